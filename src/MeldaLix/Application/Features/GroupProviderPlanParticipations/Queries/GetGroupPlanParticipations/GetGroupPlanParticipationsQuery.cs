/*
 * Asks for the plan participations of one group provider as a read-only list.
 */
using MediatR;
using MeldaLix.Application.PlanParticipations;

namespace MeldaLix.Application.Features.GroupProviderPlanParticipations.Queries.GetGroupPlanParticipations;

public record GetGroupPlanParticipationsQuery(Guid GroupProviderId) : IRequest<IReadOnlyList<GroupPlanParticipationDto>>;
