/*
 * Paged list request for group-provider participations. It takes optional owner, plan, status,
 * source, date-range and creator filters, plus free-text search and sorting. The explicit
 * IParticipationListQuery members let the shared list code read EntityProviderId as the owner and
 * FilterProvider as the owner filter.
 */
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipations;

public record GetGroupProviderPlanParticipationsQuery(
    Guid? EntityProviderId, Guid? PlanId, bool? IsActive, string? Search, string? SearchField, string? SearchFields, string? SortBy, string? SortOrder,
    string? FilterProvider, string? FilterPlan, ParticipationStatus? FilterParticipationStatus,
    DateTime? FilterEffectiveFromFrom, DateTime? FilterEffectiveFromTo, DateTime? FilterEffectiveToFrom, DateTime? FilterEffectiveToTo,
    ParticipationSource? FilterSource, string? FilterCreatedBy, DateTime? FilterCreatedFrom, DateTime? FilterCreatedTo,
    int PageNumber, int PageSize) : IRequest<PaginatedList<GroupProviderPlanParticipationListItemDto>>, IParticipationListQuery
{
    Guid? IParticipationListQuery.OwnerId => EntityProviderId;
    string? IParticipationListQuery.FilterOwner => FilterProvider;
}
