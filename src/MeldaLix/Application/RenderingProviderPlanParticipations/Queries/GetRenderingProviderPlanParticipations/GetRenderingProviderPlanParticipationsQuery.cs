/*
 * Carries the list filters, sort and paging for rendering provider plan participations. The
 * explicit IParticipationListQuery members map the provider-specific fields to the shared
 * contract's names. EntityProviderId becomes OwnerId, FilterProvider becomes FilterOwner, and the
 * Start/End effective-date bounds become From/To.
 */
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.RenderingProviderPlanParticipations.Queries.GetRenderingProviderPlanParticipations;

public record GetRenderingProviderPlanParticipationsQuery(
    Guid? EntityProviderId, Guid? PlanId, bool? IsActive, string? Search, string? SearchField, string? SearchFields, string? SortBy, string? SortOrder,
    string? FilterProvider, string? FilterPlan, ParticipationStatus? FilterParticipationStatus, ParticipationSource? FilterSource,
    DateTime? FilterEffectiveFromStart, DateTime? FilterEffectiveFromEnd, DateTime? FilterEffectiveToStart, DateTime? FilterEffectiveToEnd,
    string? FilterCreatedBy, DateTime? FilterCreatedFrom, DateTime? FilterCreatedTo,
    int PageNumber, int PageSize) : IRequest<PaginatedList<RenderingProviderPlanParticipationListItemDto>>, IParticipationListQuery
{
    Guid? IParticipationListQuery.OwnerId => EntityProviderId;
    string? IParticipationListQuery.FilterOwner => FilterProvider;
    /// <summary>
    /// Each Start bound maps to From and each End bound to To. FilterEffectiveFrom* bound the
    /// EffectiveFrom date and FilterEffectiveTo* bound the EffectiveTo date, so swapping a pair
    /// would hand bounds to the wrong members.
    /// </summary>
    DateTime? IParticipationListQuery.FilterEffectiveFromFrom => FilterEffectiveFromStart;
    DateTime? IParticipationListQuery.FilterEffectiveFromTo => FilterEffectiveFromEnd;
    DateTime? IParticipationListQuery.FilterEffectiveToFrom => FilterEffectiveToStart;
    DateTime? IParticipationListQuery.FilterEffectiveToTo => FilterEffectiveToEnd;
}
