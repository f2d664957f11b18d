/*
 * Carries the list parameters for entity plan participations and exposes the entity fields under
 * the generic owner names. Paired filters give ranges for EffectiveFrom, EffectiveTo and
 * CreatedAt, and each null value leaves its filter out.
 */
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.PlanParticipations;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityPlanParticipations.Queries.GetEntityPlanParticipations;

public record GetEntityPlanParticipationsQuery(
    Guid? EntityId, Guid? PlanId, bool? IsActive, string? Search, string? SearchField, string? SortBy, string? SortOrder,
    string? FilterEntity, string? FilterPlan, ParticipationStatus? FilterParticipationStatus,
    DateTime? FilterEffectiveFromFrom, DateTime? FilterEffectiveFromTo, DateTime? FilterEffectiveToFrom, DateTime? FilterEffectiveToTo,
    ParticipationSource? FilterSource, string? FilterCreatedBy, DateTime? FilterCreatedFrom, DateTime? FilterCreatedTo,
    int PageNumber, int PageSize) : IRequest<PaginatedList<EntityPlanParticipationListItemDto>>, IParticipationListQuery
{
    /// <summary>
    /// The explicit interface members map the entity-specific id and name filters onto the generic
    /// owner fields read by the shared list code.
    /// </summary>
    Guid? IParticipationListQuery.OwnerId => EntityId;
    string? IParticipationListQuery.FilterOwner => FilterEntity;
}
