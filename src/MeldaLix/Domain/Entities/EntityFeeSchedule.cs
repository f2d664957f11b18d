using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>The one fee schedule of an entity: how its billable and expected commercial in-network amounts are derived.</summary>
public class EntityFeeSchedule : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public Guid EntityId { get; set; }
    public Entity? Entity { get; set; }
    public CommercialInStrategy BillableCommercialInStrategy { get; set; }
    public decimal? BillableMedicarePercent { get; set; }
    public CommercialInStrategy ExpectedCommercialInStrategy { get; set; }
    public decimal? ExpectedMedicarePercent { get; set; }
    public List<EntityFeeScheduleCustomLine> CustomLines { get; set; } = new();
}
