/*
 * Names the page type that the group provider participation list query returns; it adds nothing to
 * PaginatedList and passes items, total count, page number and size straight to the base
 * constructor.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipations;

namespace MeldaLix.Application.Features.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipationList;

public class GetGroupProviderPlanParticipationListResult(IReadOnlyCollection<GroupProviderPlanParticipationListItemDto> items, int count, int pageNumber, int pageSize)
    : PaginatedList<GroupProviderPlanParticipationListItemDto>(items, count, pageNumber, pageSize);
