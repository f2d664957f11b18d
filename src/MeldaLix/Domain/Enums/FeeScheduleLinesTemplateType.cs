namespace MeldaLix.Domain.Enums;

/// <summary>Line sheet layouts: Standard (fee, RV, PC/TC) or Percentile (fee and the 50th-95th percentiles).</summary>
public enum FeeScheduleLinesTemplateType
{
    Standard = 0,
    Percentile = 1
}
