/*
 * Create request for a group-provider participation, answered with a Result. The explicit
 * IParticipationFields.OwnerId member exposes EntityProviderId as the owner to shared
 * participation code.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Commands.CreateGroupProviderPlanParticipation;

public record CreateGroupProviderPlanParticipationCommand(
    Guid? EntityProviderId, Guid PayerId, Guid? PlanId, ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom, DateTime? EffectiveTo, ParticipationSource Source, bool IsActive) : IRequest<Result<Guid>>, IParticipationFields
{
    Guid? IParticipationFields.OwnerId => EntityProviderId;
}
