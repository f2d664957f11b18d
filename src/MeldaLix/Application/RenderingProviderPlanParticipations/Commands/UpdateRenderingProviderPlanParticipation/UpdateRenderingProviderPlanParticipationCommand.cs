/*
 * Carries the id of the participation to update plus its new values. As in the create command,
 * OwnerId exposes EntityProviderId through IParticipationFields.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Commands.UpdateRenderingProviderPlanParticipation;

public record UpdateRenderingProviderPlanParticipationCommand(
    Guid Id, Guid EntityProviderId, Guid PayerId, Guid? PlanId, ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom, DateTime? EffectiveTo, ParticipationSource Source, bool IsActive) : IRequest<Result>, IParticipationFields
{
    Guid? IParticipationFields.OwnerId => EntityProviderId;
}
