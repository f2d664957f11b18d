namespace MeldaLix.Domain.Enums;

/// <summary>How commercial in-network amounts are derived: a percent of Medicare, or custom lines uploaded per payer.</summary>
public enum CommercialInStrategy
{
    MedicarePercent = 0,
    Custom = 1
}
