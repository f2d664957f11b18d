/*
 * Updates an existing facility plan participation identified by Id.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FacilityPlanParticipations.Commands.UpdateFacilityPlanParticipation;

public record UpdateFacilityPlanParticipationCommand(
    Guid Id, Guid FacilityId, Guid PayerId, Guid? PlanId, ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom, DateTime? EffectiveTo, ParticipationSource Source, bool IsActive) : IRequest<Result>, IParticipationFields
{
    /// <summary>
    /// Exposes FacilityId as the shared owner Id, widened to Guid?.
    /// </summary>
    Guid? IParticipationFields.OwnerId => FacilityId;
}
