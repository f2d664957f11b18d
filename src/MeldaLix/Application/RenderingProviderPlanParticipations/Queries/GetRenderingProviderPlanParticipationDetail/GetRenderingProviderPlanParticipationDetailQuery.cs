/*
 * Requests one rendering provider plan participation by id, answered as a Result wrapping the
 * detail DTO.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.PlanParticipations;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Queries.GetRenderingProviderPlanParticipationDetail;

public record GetRenderingProviderPlanParticipationDetailQuery(Guid Id) : IRequest<Result<RenderingProviderPlanParticipationDetailDto>>;
