/*
 * Participation rows keep one generic owner pair, OwnerId and OwnerName, on the base class and
 * hide it from JSON. Each area subclass re-exposes that pair under its own read-only names, so
 * serialized output shows, for example, FacilityId and FacilityName instead of the generic pair.
 */
using System.Text.Json.Serialization;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.PlanParticipations;

/// <summary>Fields shared by every participation list row and detail; each area names its owner fields.</summary>
public abstract class PlanParticipationDto
{
    public Guid Id { get; set; }
    /// <summary>
    /// JsonIgnore keeps the generic owner id and name out of serialized output, and each subclass's
    /// getter-only properties forward to them.
    /// </summary>
    [JsonIgnore] public Guid? OwnerId { get; set; }
    [JsonIgnore] public string? OwnerName { get; set; }
    public Guid PayerId { get; set; }
    public string? PayerName { get; set; }
    public Guid? PlanId { get; set; }
    public string? PlanName { get; set; }
    public ParticipationStatus ParticipationStatus { get; set; }
    public DateTime? EffectiveFrom { get; set; }
    public DateTime? EffectiveTo { get; set; }
    public ParticipationSource Source { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedAt { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public string? UpdatedBy { get; set; }
}

/// <summary>A row of an entity-owned list: the owner is named EntityId/EntityName.</summary>
public abstract class EntityOwnedParticipationDto : PlanParticipationDto
{
    public Guid? EntityId => OwnerId;
    public string? EntityName => OwnerName;
}

/// <summary>
/// Facility-owned rows present the owner as FacilityId and FacilityName.
/// </summary>
public abstract class FacilityOwnedParticipationDto : PlanParticipationDto
{
    public Guid? FacilityId => OwnerId;
    public string? FacilityName => OwnerName;
}

/// <summary>
/// Provider-owned rows present the owner as EntityProviderId and ProviderName.
/// </summary>
public abstract class ProviderOwnedParticipationDto : PlanParticipationDto
{
    public Guid? EntityProviderId => OwnerId;
    public string? ProviderName => OwnerName;
}
