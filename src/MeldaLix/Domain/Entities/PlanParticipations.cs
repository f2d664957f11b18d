using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>Links an owner of the organization to a payer and, optionally, one of its plans for a period.</summary>
public abstract class PlanParticipation : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public Guid PayerId { get; set; }
    public Payer? Payer { get; set; }
    public Guid? PlanId { get; set; }
    public Plan? Plan { get; set; }
    public ParticipationStatus ParticipationStatus { get; set; }
    public DateTime? EffectiveFrom { get; set; }
    public DateTime? EffectiveTo { get; set; }
    public ParticipationSource Source { get; set; }
    public bool IsActive { get; set; } = true;
}

public class EntityPlanParticipation : PlanParticipation
{
    public Guid EntityId { get; set; }
    public Entity? Entity { get; set; }
}

public class FacilityPlanParticipation : PlanParticipation
{
    public Guid FacilityId { get; set; }
    public Facility? Facility { get; set; }
}

/// <summary>A group provider's participation; without a provider it stands for the whole group.</summary>
public class GroupProviderPlanParticipation : PlanParticipation
{
    public Guid? EntityProviderId { get; set; }
    public EntityProvider? EntityProvider { get; set; }
}

public class RenderingProviderPlanParticipation : PlanParticipation
{
    public Guid EntityProviderId { get; set; }
    public EntityProvider? EntityProvider { get; set; }
}
