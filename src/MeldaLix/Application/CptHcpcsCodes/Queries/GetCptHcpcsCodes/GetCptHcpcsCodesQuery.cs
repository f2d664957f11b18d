/*
 * Lists CPT/HCPCS codes a page at a time as CptHcpcsCodeDto items. The handler derives from
 * GetCodeSetsHandler and overrides only Filter, which adds the CPT/HCPCS conditions to the query
 * it is given.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.CptHcpcsCodes.Queries.GetCptHcpcsCodes;

/// <summary>
/// CodeType and FilterCodeType are separate fields; when both are set, both conditions apply, so
/// two differing values match nothing.
/// </summary>
public record GetCptHcpcsCodesQuery(
    string? Code,
    CptHcpcsCodeType? CodeType,
    bool? IsActive,
    string? Search,
    string? SearchField,
    string? SearchFields,
    string? SortBy,
    string? SortOrder,
    string? FilterCode,
    string? FilterShortDescription,
    CptHcpcsCodeType? FilterCodeType,
    bool? FilterIsAddOn,
    int PageNumber,
    int PageSize) : IRequest<PaginatedList<CptHcpcsCodeDto>>, ICodeSetListQuery;

public class GetCptHcpcsCodesQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetsHandler<GetCptHcpcsCodesQuery, CptHcpcsCode, CptHcpcsCodeDto>(db, currentOrg)
{
    /// <summary>
    /// Code matches exactly, ignoring case, while FilterCode and FilterShortDescription go through
    /// Like. Each When adds its condition only when its test is true, for example FilterIsAddOn
    /// only when it has a value.
    /// </summary>
    protected override IQueryable<CptHcpcsCode> Filter(IQueryable<CptHcpcsCode> query, GetCptHcpcsCodesQuery r) =>
        query
            .When(r.Code != null, e => e.Code.ToLower() == r.Code!.ToLower())
            .When(r.CodeType.HasValue, e => e.CodeType == r.CodeType)
            .Like(r.FilterCode, e => e.Code)
            .Like(r.FilterShortDescription, e => e.ShortDescription)
            .When(r.FilterCodeType.HasValue, e => e.CodeType == r.FilterCodeType)
            .When(r.FilterIsAddOn.HasValue, e => e.IsAddOn == r.FilterIsAddOn);
}
