/*
 * Pages through NDC codes. The shared GetCodeSetsHandler handles search, sort and paging, and
 * Filter narrows the rows by code, text fields and effective-date ranges.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.NdcCodes.Queries.GetNdcCodes;

public record GetNdcCodesQuery(
    string? NdcCodeValue,
    bool? IsActive,
    string? Search,
    string? SearchField,
    string? SortBy,
    string? SortOrder,
    string? FilterNdcCodeValue,
    string? FilterDescription,
    string? FilterPackageSize,
    string? FilterUnitOfMeasure,
    DateTime? FilterEffectiveStartFrom,
    DateTime? FilterEffectiveStartTo,
    DateTime? FilterEffectiveEndFrom,
    DateTime? FilterEffectiveEndTo,
    int PageNumber,
    int PageSize) : IRequest<PaginatedList<NdcCodeDto>>, ICodeSetListQuery;

public class GetNdcCodesQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetsHandler<GetNdcCodesQuery, NdcCode, NdcCodeDto>(db, currentOrg)
{
    /// <summary>
    /// NdcCodeValue is an exact match with case ignored, and the Filter text values go through
    /// Like. Date filters arrive as DateTime and pass through CodeSetQueryExtensions.Day before
    /// they are compared with the stored effective dates. Both From and To bounds are inclusive. A
    /// row whose date is null fails any bound set on that date, because comparing with null is
    /// false.
    /// </summary>
    protected override IQueryable<NdcCode> Filter(IQueryable<NdcCode> query, GetNdcCodesQuery r) =>
        query
            .When(r.NdcCodeValue != null, e => e.NdcCodeValue.ToLower() == r.NdcCodeValue!.ToLower())
            .Like(r.FilterNdcCodeValue, e => e.NdcCodeValue)
            .Like(r.FilterDescription, e => e.Description)
            .Like(r.FilterPackageSize, e => e.PackageSize)
            .Like(r.FilterUnitOfMeasure, e => e.UnitOfMeasure)
            .When(r.FilterEffectiveStartFrom.HasValue, e => e.EffectiveStartDate >= CodeSetQueryExtensions.Day(r.FilterEffectiveStartFrom))
            .When(r.FilterEffectiveStartTo.HasValue, e => e.EffectiveStartDate <= CodeSetQueryExtensions.Day(r.FilterEffectiveStartTo))
            .When(r.FilterEffectiveEndFrom.HasValue, e => e.EffectiveEndDate >= CodeSetQueryExtensions.Day(r.FilterEffectiveEndFrom))
            .When(r.FilterEffectiveEndTo.HasValue, e => e.EffectiveEndDate <= CodeSetQueryExtensions.Day(r.FilterEffectiveEndTo));
}
