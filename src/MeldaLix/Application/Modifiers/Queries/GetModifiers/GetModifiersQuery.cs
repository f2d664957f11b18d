/*
 * Pages through modifiers. The query's search, sort and paging members go to the shared
 * GetCodeSetsHandler, and Filter adds the modifier-specific conditions.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Modifiers.Queries.GetModifiers;

public record GetModifiersQuery(
    string? ModifierCode,
    ModifierType? ModifierType,
    bool? IsActive,
    string? Search,
    string? SearchField,
    string? SearchFields,
    string? SortBy,
    string? SortOrder,
    string? FilterModifierCode,
    string? FilterDescription,
    ModifierType? FilterModifierType,
    string? FilterCreatedBy,
    DateTime? FilterCreatedFrom,
    DateTime? FilterCreatedTo,
    int PageNumber,
    int PageSize) : IRequest<PaginatedList<ModifierDto>>, ICodeSetListQuery;

public class GetModifiersQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetsHandler<GetModifiersQuery, Modifier, ModifierDto>(db, currentOrg)
{
    /// <summary>
    /// ModifierCode is an exact match with case ignored, done by lowering both sides, while
    /// FilterModifierCode and FilterDescription go through the shared Like helper. ModifierType and
    /// FilterModifierType are separate equality conditions, so setting both to different types
    /// gives an empty result. Created applies the creator and creation-date filters.
    /// </summary>
    protected override IQueryable<Modifier> Filter(IQueryable<Modifier> query, GetModifiersQuery r) =>
        query
            .When(r.ModifierCode != null, e => e.ModifierCode.ToLower() == r.ModifierCode!.ToLower())
            .When(r.ModifierType.HasValue, e => e.ModifierType == r.ModifierType)
            .Like(r.FilterModifierCode, e => e.ModifierCode)
            .Like(r.FilterDescription, e => e.Description)
            .When(r.FilterModifierType.HasValue, e => e.ModifierType == r.FilterModifierType)
            .Created(r.FilterCreatedBy, r.FilterCreatedFrom, r.FilterCreatedTo);
}
