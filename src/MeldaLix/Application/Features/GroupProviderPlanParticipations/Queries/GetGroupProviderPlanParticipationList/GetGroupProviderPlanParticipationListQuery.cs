/*
 * Requests a page of group provider plan participations, filtered by provider, payer, plan,
 * activity and as-of date.
 */
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipations;
using MeldaLix.Application.PlanParticipations;

namespace MeldaLix.Application.Features.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipationList;

/// <summary>Participations in force on AsOfDate (when given); page 1 of 10 unless told otherwise.</summary>
public record GetGroupProviderPlanParticipationListQuery(
    Guid? EntityProviderId, Guid? PayerId, Guid? PlanId, bool? IsActive, DateOnly? AsOfDate, int? Page, int? PageSize)
    : IRequest<GetGroupProviderPlanParticipationListResult>, IParticipationListQuery
{
    Guid? IParticipationListQuery.OwnerId => EntityProviderId;
    /// <summary>
    /// Explicit implementations let these int members sit beside the nullable record properties of
    /// the same names; only null is replaced, so Page = 0 stays 0 while Page = null gives 1.
    /// </summary>
    int IParticipationListQuery.PageNumber => Page ?? 1;
    int IParticipationListQuery.PageSize => PageSize ?? 10;
}
