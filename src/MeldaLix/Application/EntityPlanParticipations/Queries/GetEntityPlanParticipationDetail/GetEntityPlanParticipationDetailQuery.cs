/*
 * Requests one entity plan participation's detail by its id.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.PlanParticipations;

namespace MeldaLix.Application.EntityPlanParticipations.Queries.GetEntityPlanParticipationDetail;

public record GetEntityPlanParticipationDetailQuery(Guid Id) : IRequest<Result<EntityPlanParticipationDetailDto>>;
