/*
 * Lists ICD codes page by page. The query carries the search, sort and page fields that the
 * generic code-set list handler receives. This handler only narrows the rows by ICD-specific
 * values in its Filter override.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.IcdCodes.Queries.GetIcdCodes;

public record GetIcdCodesQuery(
    string? Code,
    string? Version,
    bool? IsActive,
    string? Search,
    string? SearchField,
    string? SortBy,
    string? SortOrder,
    string? FilterCode,
    string? FilterDescription,
    string? FilterVersion,
    bool? FilterIsBillable,
    int PageNumber,
    int PageSize) : IRequest<PaginatedList<IcdCodeDto>>, ICodeSetListQuery;

public class GetIcdCodesQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetsHandler<GetIcdCodesQuery, IcdCode, IcdCodeDto>(db, currentOrg)
{
    /// <summary>
    /// Code and Version must match whole values, with both sides lowered so case is ignored. The
    /// Filter values go through Like on their own columns. FilterIsBillable compares the flag only
    /// when a value is given, so leaving it null keeps billable and non-billable codes alike.
    /// </summary>
    protected override IQueryable<IcdCode> Filter(IQueryable<IcdCode> query, GetIcdCodesQuery r) =>
        query
            .When(r.Code != null, e => e.Code.ToLower() == r.Code!.ToLower())
            .When(r.Version != null, e => e.Version.ToLower() == r.Version!.ToLower())
            .Like(r.FilterCode, e => e.Code)
            .Like(r.FilterDescription, e => e.Description)
            .Like(r.FilterVersion, e => e.Version)
            .When(r.FilterIsBillable.HasValue, e => e.IsBillable == r.FilterIsBillable);
}
