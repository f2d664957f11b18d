namespace MeldaLix.Domain.Entities;

/// <summary>A billed service line of a patient account, with what was paid and written off.</summary>
public class BillingLine
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid OrganizationId { get; set; }
    public int PatientAccountHeaderId { get; set; }
    public DateOnly ServiceDate { get; set; }
    public string CptCode { get; set; } = string.Empty;
    public string? PayerName { get; set; }
    public decimal ChargeAmount { get; set; }
    public decimal PaidAmount { get; set; }
    public decimal WriteOffAmount { get; set; }
}
