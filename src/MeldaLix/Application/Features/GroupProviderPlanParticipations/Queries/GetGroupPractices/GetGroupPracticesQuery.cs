/*
 * Asks for the practices under one group provider as a read-only list.
 */
using MediatR;

namespace MeldaLix.Application.Features.GroupProviderPlanParticipations.Queries.GetGroupPractices;

public record GetGroupPracticesQuery(Guid GroupProviderId) : IRequest<IReadOnlyList<GroupPracticeDto>>;
