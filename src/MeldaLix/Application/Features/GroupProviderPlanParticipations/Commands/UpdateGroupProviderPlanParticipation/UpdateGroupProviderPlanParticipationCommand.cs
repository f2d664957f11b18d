/*
 * Updates a group provider plan participation by Id; unlike the create command, IsActive has no
 * default.
 */
using MediatR;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Features.GroupProviderPlanParticipations.Commands.UpdateGroupProviderPlanParticipation;

public record UpdateGroupProviderPlanParticipationCommand(
    Guid Id, Guid? EntityProviderId, Guid PayerId, Guid? PlanId, ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom, DateTime? EffectiveTo, ParticipationSource Source, bool IsActive)
    : IRequest<UpdateGroupProviderPlanParticipationResult>, IParticipationFields
{
    /// <summary>
    /// Uses the same owner mapping as the create command, including a possibly null
    /// EntityProviderId.
    /// </summary>
    Guid? IParticipationFields.OwnerId => EntityProviderId;
}
