/*
 * Requests removal of one facility plan participation by its Id.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.FacilityPlanParticipations.Commands.DeleteFacilityPlanParticipation;

public record DeleteFacilityPlanParticipationCommand(Guid Id) : IRequest<Result>;
