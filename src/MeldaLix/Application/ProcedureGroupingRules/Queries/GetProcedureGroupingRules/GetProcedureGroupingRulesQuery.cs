/*
 * Lists procedure grouping rules through the shared GetCodeSetsHandler. Only the rule-specific
 * filters are supplied here, through the Filter override.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.ProcedureGroupingRules.Queries.GetProcedureGroupingRules;

/// <summary>
/// ICodeSetListQuery lets the shared handler read the search, sort and paging values. GroupCode and
/// CptHcpcsCode are exact filters, while the Filter-prefixed values are partial ones.
/// </summary>
public record GetProcedureGroupingRulesQuery(
    string? GroupCode,
    string? CptHcpcsCode,
    bool? IsActive,
    string? Search,
    string? SearchField,
    string? SortBy,
    string? SortOrder,
    string? FilterGroupCode,
    string? FilterGroupName,
    string? FilterCptHcpcsCode,
    int PageNumber,
    int PageSize) : IRequest<PaginatedList<ProcedureGroupingRuleDto>>, ICodeSetListQuery;

public class GetProcedureGroupingRulesQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetsHandler<GetProcedureGroupingRulesQuery, ProcedureGroupingRule, ProcedureGroupingRuleDto>(db, currentOrg)
{
    /// <summary>
    /// GroupCode and CptHcpcsCode are lowered on both sides before comparing, so "abc" matches a
    /// stored "ABC". The FilterGroupCode, FilterGroupName and FilterCptHcpcsCode values go to the
    /// Like helper instead.
    /// </summary>
    protected override IQueryable<ProcedureGroupingRule> Filter(IQueryable<ProcedureGroupingRule> query, GetProcedureGroupingRulesQuery r) =>
        query
            .When(r.GroupCode != null, e => e.GroupCode.ToLower() == r.GroupCode!.ToLower())
            .When(r.CptHcpcsCode != null, e => e.CptHcpcsCode.ToLower() == r.CptHcpcsCode!.ToLower())
            .Like(r.FilterGroupCode, e => e.GroupCode)
            .Like(r.FilterGroupName, e => e.GroupName)
            .Like(r.FilterCptHcpcsCode, e => e.CptHcpcsCode);
}
