/*
 * A custom line of an entity's fee schedule. It names a payer, an optional place of service and
 * service type codes, and gives optional charged and allowed amounts of the stated kind.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

public class EntityFeeScheduleCustomLine : BaseAuditableEntity
{
    public Guid EntityFeeScheduleId { get; set; }
    public EntityFeeScheduleAmountKind Kind { get; set; }
    public string PayerName { get; set; } = string.Empty;
    public string? PlaceOfServiceId { get; set; }
    public List<string> ServiceTypeCodes { get; set; } = new();
    public decimal? AmountCharged { get; set; }
    public decimal? AmountAllowed { get; set; }
    public string? Notes { get; set; }
}
