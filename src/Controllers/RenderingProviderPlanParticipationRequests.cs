/*
 * Defines the create and update request bodies for a rendering provider's plan participation; both
 * share the same members and differ only in IsActive's default.
 */
using MeldaLix.Domain.Enums;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Omitting IsActive yields true; PlanId and both effective dates may be null.
/// </summary>
public record CreateRenderingProviderPlanParticipationRequest(
    Guid EntityProviderId,
    Guid PayerId,
    Guid? PlanId,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive = true);

/// <summary>
/// IsActive has no default here, so each update states the flag itself.
/// </summary>
public record UpdateRenderingProviderPlanParticipationRequest(
    Guid EntityProviderId,
    Guid PayerId,
    Guid? PlanId,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive);
