/*
 * Creates a group provider plan participation; IsActive is true unless given.
 */
using MediatR;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Features.GroupProviderPlanParticipations.Commands.CreateGroupProviderPlanParticipation;

public record CreateGroupProviderPlanParticipationCommand(
    Guid? EntityProviderId, Guid PayerId, Guid? PlanId, ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom, DateTime? EffectiveTo, ParticipationSource Source, bool IsActive = true)
    : IRequest<CreateGroupProviderPlanParticipationResult>, IParticipationFields
{
    /// <summary>
    /// EntityProviderId passes through unchanged, so a null here reaches the shared code as a null
    /// owner.
    /// </summary>
    Guid? IParticipationFields.OwnerId => EntityProviderId;
}
