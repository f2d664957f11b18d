namespace MeldaLix.Domain.Enums;

/// <summary>Which amount of a line is the base fee: FeeAmount, or a percentile (FeeAmount when that percentile is empty).</summary>
public enum CalculationModel
{
    Fixed = 0,
    Percentile50 = 1,
    Percentile60 = 2,
    Percentile70 = 3,
    Percentile75 = 4,
    Percentile80 = 5,
    Percentile85 = 6,
    Percentile90 = 7,
    Percentile95 = 8
}
