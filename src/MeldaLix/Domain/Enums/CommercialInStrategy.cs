namespace MeldaLix.Domain.Enums;

/// <summary>How in-network commercial lines are priced: as a percent of Medicare, or by their own rates.</summary>
public enum CommercialInStrategy
{
    PercentOfMedicare = 1,
    OwnRates = 2
}
