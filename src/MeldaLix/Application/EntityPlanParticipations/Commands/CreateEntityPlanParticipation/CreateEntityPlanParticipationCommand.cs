/*
 * Carries a new participation for an entity, with the organization id given explicitly rather than
 * read from the current context.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityPlanParticipations.Commands.CreateEntityPlanParticipation;

public record CreateEntityPlanParticipationCommand(
    Guid OrganizationId, Guid EntityId, Guid PayerId, Guid? PlanId, ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom, DateTime? EffectiveTo, ParticipationSource Source, bool IsActive) : IRequest<Result<Guid>>, IParticipationFields
{
    /// <summary>
    /// The explicit interface member exposes EntityId as the generic OwnerId that the shared
    /// participation code reads.
    /// </summary>
    Guid? IParticipationFields.OwnerId => EntityId;
}
