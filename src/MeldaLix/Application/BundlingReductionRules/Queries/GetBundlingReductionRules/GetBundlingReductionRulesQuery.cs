/*
 * List query for bundling/reduction rules. The record carries the shared list parameters plus the
 * rule's own filters. The handler supplies only those extra filters to the shared list handler,
 * whose query is already limited to the caller's organization.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.BundlingReductionRules.Queries.GetBundlingReductionRules;

public record GetBundlingReductionRulesQuery(
    string? PrimaryCptCode,
    string? SecondaryCptCode,
    BundlingReductionRuleType? RuleType,
    bool? IsActive,
    string? Search,
    string? SearchField,
    string? SearchFields,
    string? SortBy,
    string? SortOrder,
    string? FilterCreatedBy,
    DateTime? FilterCreatedFrom,
    DateTime? FilterCreatedTo,
    int PageNumber,
    int PageSize) : IRequest<PaginatedList<BundlingReductionRuleDto>>, ICodeSetListQuery;

public class GetBundlingReductionRulesQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetsHandler<GetBundlingReductionRulesQuery, BundlingReductionRule, BundlingReductionRuleDto>(db, currentOrg)
{
    /// <summary>
    /// A null filter is skipped. Codes match whole and case-insensitively by lowering both sides,
    /// so an empty string matches only empty codes. Created adds created-by text and a created-date
    /// range whose date-only end includes that whole day.
    /// </summary>
    protected override IQueryable<BundlingReductionRule> Filter(IQueryable<BundlingReductionRule> query, GetBundlingReductionRulesQuery r) =>
        query
            .When(r.PrimaryCptCode != null, e => e.PrimaryCptCode.ToLower() == r.PrimaryCptCode!.ToLower())
            .When(r.SecondaryCptCode != null, e => e.SecondaryCptCode.ToLower() == r.SecondaryCptCode!.ToLower())
            .When(r.RuleType.HasValue, e => e.RuleType == r.RuleType)
            .Created(r.FilterCreatedBy, r.FilterCreatedFrom, r.FilterCreatedTo);
}
