/*
 * Requests one facility plan participation's detail by Id, wrapped in a Result.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.PlanParticipations;

namespace MeldaLix.Application.FacilityPlanParticipations.Queries.GetFacilityPlanParticipationDetail;

public record GetFacilityPlanParticipationDetailQuery(Guid Id) : IRequest<Result<FacilityPlanParticipationDetailDto>>;
