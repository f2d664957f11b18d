/*
 * Creates a plan participation for a facility, naming the organization explicitly and returning
 * the new Id.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FacilityPlanParticipations.Commands.CreateFacilityPlanParticipation;

public record CreateFacilityPlanParticipationCommand(
    Guid OrganizationId, Guid FacilityId, Guid PayerId, Guid? PlanId, ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom, DateTime? EffectiveTo, ParticipationSource Source, bool IsActive) : IRequest<Result<Guid>>, IParticipationFields
{
    /// <summary>
    /// Explicit, so OwnerId stays off the record's own members; the facility is the owner.
    /// </summary>
    Guid? IParticipationFields.OwnerId => FacilityId;
}
