/*
 * Lists add-on codes page by page. The generic code-set list handler takes the query, and the
 * Filter override adds the conditions that only add-on codes have: code, code type, descriptions,
 * the effective-date ranges and the creator and creation dates.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.AddOnCodes.Queries.GetAddOnCodes;

public record GetAddOnCodesQuery(
    string? Code,
    CptHcpcsCodeType? CodeType,
    bool? IsActive,
    string? Search,
    string? SearchField,
    string? SearchFields,
    string? SortBy,
    string? SortOrder,
    string? FilterShortDescription,
    string? FilterLongDescription,
    DateTime? FilterEffectiveStartFrom,
    DateTime? FilterEffectiveStartTo,
    DateTime? FilterEffectiveEndFrom,
    DateTime? FilterEffectiveEndTo,
    string? FilterCreatedBy,
    DateTime? FilterCreatedFrom,
    DateTime? FilterCreatedTo,
    int PageNumber,
    int PageSize) : IRequest<PaginatedList<AddOnCodeDto>>, ICodeSetListQuery;

public class GetAddOnCodesQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetsHandler<GetAddOnCodesQuery, AddOnCode, AddOnCodeDto>(db, currentOrg)
{
    protected override IQueryable<AddOnCode> Filter(IQueryable<AddOnCode> query, GetAddOnCodesQuery r) =>
        query
            .When(r.Code != null, e => e.Code.ToLower() == r.Code!.ToLower())
            .When(r.CodeType.HasValue, e => e.CodeType == r.CodeType)
            .Like(r.FilterShortDescription, e => e.ShortDescription)
            .Like(r.FilterLongDescription, e => e.LongDescription)
            .When(r.FilterEffectiveStartFrom.HasValue, e => e.EffectiveStartDate >= CodeSetQueryExtensions.Day(r.FilterEffectiveStartFrom))
            .When(r.FilterEffectiveStartTo.HasValue, e => e.EffectiveStartDate <= CodeSetQueryExtensions.Day(r.FilterEffectiveStartTo))
            .When(r.FilterEffectiveEndFrom.HasValue, e => e.EffectiveEndDate >= CodeSetQueryExtensions.Day(r.FilterEffectiveEndFrom))
            .When(r.FilterEffectiveEndTo.HasValue, e => e.EffectiveEndDate <= CodeSetQueryExtensions.Day(r.FilterEffectiveEndTo))
            .Created(r.FilterCreatedBy, r.FilterCreatedFrom, r.FilterCreatedTo);
}
