/*
 * Lists applicability rules page by page through the generic code-set list handler. Its Filter
 * override adds the conditions that only rules have: payer category, display name, payer entity
 * type, plan type, fee schedule and the creator and creation dates.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.ApplicabilityRules.Queries.GetApplicabilityRules;

public record GetApplicabilityRulesQuery(
    ApplicabilityPayerCategory? PayerCategory,
    bool? IsActive,
    string? Search,
    string? SearchField,
    string? SearchFields,
    string? SortBy,
    string? SortOrder,
    string? FilterDisplayName,
    string? FilterResponsiblePayerEntityType,
    PlanCategory? FilterResponsiblePlanType,
    ApplicabilityFeeScheduleApplied? FilterFeeScheduleApplied,
    string? FilterCreatedBy,
    DateTime? FilterCreatedFrom,
    DateTime? FilterCreatedTo,
    int PageNumber,
    int PageSize) : IRequest<PaginatedList<ApplicabilityRuleDto>>, ICodeSetListQuery;

public class GetApplicabilityRulesQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetsHandler<GetApplicabilityRulesQuery, ApplicabilityRule, ApplicabilityRuleDto>(db, currentOrg)
{
    protected override IQueryable<ApplicabilityRule> Filter(IQueryable<ApplicabilityRule> query, GetApplicabilityRulesQuery r) =>
        query
            .When(r.PayerCategory.HasValue, e => e.PayerCategory == r.PayerCategory)
            .Like(r.FilterDisplayName, e => e.DisplayName)
            .Like(r.FilterResponsiblePayerEntityType, e => e.ResponsiblePayerEntityType)
            .When(r.FilterResponsiblePlanType.HasValue, e => e.ResponsiblePlanType == r.FilterResponsiblePlanType)
            .When(r.FilterFeeScheduleApplied.HasValue, e => e.FeeScheduleApplied == r.FilterFeeScheduleApplied)
            .Created(r.FilterCreatedBy, r.FilterCreatedFrom, r.FilterCreatedTo);
}
