/*
 * Describes a paged, searchable, sortable list of facility plan participations, with optional
 * filters on plan, status, effective dates, source and creation.
 */
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FacilityPlanParticipations.Queries.GetFacilityPlanParticipations;

public record GetFacilityPlanParticipationsQuery(
    Guid? FacilityId, Guid? PlanId, bool? IsActive, string? Search, string? SearchField, string? SortBy, string? SortOrder,
    string? FilterFacility, string? FilterPlan, ParticipationStatus? FilterParticipationStatus,
    DateTime? FilterEffectiveFromFrom, DateTime? FilterEffectiveFromTo, DateTime? FilterEffectiveToFrom, DateTime? FilterEffectiveToTo,
    ParticipationSource? FilterSource, string? FilterCreatedBy, DateTime? FilterCreatedFrom, DateTime? FilterCreatedTo,
    int PageNumber, int PageSize) : IRequest<PaginatedList<FacilityPlanParticipationListItemDto>>, IParticipationListQuery
{
    /// <summary>
    /// The facility Id and the facility filter are mapped onto the shared owner members, so the
    /// generic list code can filter by facility.
    /// </summary>
    Guid? IParticipationListQuery.OwnerId => FacilityId;
    string? IParticipationListQuery.FilterOwner => FilterFacility;
}
