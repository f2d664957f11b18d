/*
 * Carries the new values for an existing entity participation; Id picks the record, and EntityId
 * is exposed as OwnerId.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityPlanParticipations.Commands.UpdateEntityPlanParticipation;

public record UpdateEntityPlanParticipationCommand(
    Guid Id, Guid EntityId, Guid PayerId, Guid? PlanId, ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom, DateTime? EffectiveTo, ParticipationSource Source, bool IsActive) : IRequest<Result>, IParticipationFields
{
    Guid? IParticipationFields.OwnerId => EntityId;
}
