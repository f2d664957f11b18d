namespace MeldaLix.Domain.Enums;

/// <summary>Status of a payer or a plan; Active is 0 so an omitted status stays active.</summary>
public enum PayerStatus
{
    Active = 0,
    Inactive = 1
}
