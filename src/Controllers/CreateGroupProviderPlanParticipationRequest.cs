/*
 * Supplies the domain enums typing the request's status and source fields.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// IsActive defaults to true when omitted.
/// </summary>
public record CreateGroupProviderPlanParticipationRequest(
    Guid? EntityProviderId,
    Guid PayerId,
    Guid? PlanId,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive = true);
