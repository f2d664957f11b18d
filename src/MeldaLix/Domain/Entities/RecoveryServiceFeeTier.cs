namespace MeldaLix.Domain.Entities;

/// <summary>A fee bracket of an organization's recovery service: the fee percent charged on a recovered total in [MinAmount, MaxAmount).</summary>
public class RecoveryServiceFeeTier
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid OrganizationId { get; set; }
    public decimal MinAmount { get; set; }
    public decimal? MaxAmount { get; set; }
    public decimal FeePercent { get; set; }
}
