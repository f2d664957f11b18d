/*
 * Requests one group-provider participation by id; failures come back in the Result.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.PlanParticipations;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipationDetail;

public record GetGroupProviderPlanParticipationDetailQuery(Guid Id) : IRequest<Result<GroupProviderPlanParticipationDetailDto>>;
