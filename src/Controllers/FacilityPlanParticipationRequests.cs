/*
 * Two immutable positional records carry the same participation fields and differ only in how
 * IsActive defaults.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// IsActive defaults to true when the caller omits it.
/// </summary>
public record CreateFacilityPlanParticipationRequest(
    Guid FacilityId,
    Guid PayerId,
    Guid? PlanId,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive = true);

/// <summary>
/// Unlike the create request, IsActive has no default here.
/// </summary>
public record UpdateFacilityPlanParticipationRequest(
    Guid FacilityId,
    Guid PayerId,
    Guid? PlanId,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive);
