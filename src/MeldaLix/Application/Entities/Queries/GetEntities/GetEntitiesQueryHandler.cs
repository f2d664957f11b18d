/*
 * Builds a single query step by step and hands it to PaginatedList to run. The organization scope
 * comes first, then each filter that was given, then free-text search over the SearchFields map,
 * then sorting through the SortKeys map, and last a projection into EntityListItemDto. Nothing is
 * read from the database until CreateAsync pages the composed IQueryable, so all the steps execute
 * together as one query.
 */
using System.Linq.Expressions;
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.Entities.Queries.GetEntities;

public class GetEntitiesQueryHandler : IRequestHandler<GetEntitiesQuery, PaginatedList<EntityListItemDto>>
{
    /// <summary>
    /// The keys are the names callers pass in SearchField or SearchFields, matched without regard
    /// to case. Only these string columns can be searched, and ContactName is searchable even
    /// though the list DTO does not show it.
    /// </summary>
    private static readonly Dictionary<string, Expression<Func<Entity, string?>>> SearchFields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["legalName"] = e => e.LegalName,
        ["dba"] = e => e.Dba,
        ["taxId"] = e => e.TaxId,
        ["groupNpi"] = e => e.GroupNpi,
        ["contactName"] = e => e.ContactName,
    };

    /// <summary>
    /// Maps the sort names callers can use to their keys. createdOn and createdAt are two names for
    /// the same key. Value-type keys such as Type and CreatedAt are converted to object inside the
    /// expression.
    /// </summary>
    private static readonly Dictionary<string, Expression<Func<Entity, object?>>> SortKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["legalName"] = e => e.LegalName,
        ["dba"] = e => e.Dba,
        ["taxId"] = e => e.TaxId,
        ["groupNpi"] = e => e.GroupNpi,
        ["type"] = e => e.Type,
        ["status"] = e => e.Status,
        ["createdBy"] = e => e.CreatedBy,
        ["createdOn"] = e => e.CreatedAt,
        ["createdAt"] = e => e.CreatedAt,
    };

    private readonly IApplicationDbContext _db;

    public GetEntitiesQueryHandler(IApplicationDbContext db) => _db = db;

    public Task<PaginatedList<EntityListItemDto>> Handle(GetEntitiesQuery r, CancellationToken cancellationToken)
    {
        var query = _db.Entities.Where(e => e.OrganizationId == r.OrganizationId);
        if (r.Status.HasValue) query = query.Where(e => e.Status == r.Status);
        // The name filters are whole-value matches that ignore case, not substring matches: "acme"
        // finds "ACME" but not "Acme Health".
        if (!string.IsNullOrWhiteSpace(r.FilterLegalName)) query = query.Where(e => e.LegalName.ToLower() == r.FilterLegalName.ToLower());
        if (!string.IsNullOrWhiteSpace(r.FilterDba)) query = query.Where(e => e.Dba!.ToLower() == r.FilterDba.ToLower());
        // Tax ID and group NPI are compared exactly as stored, so a filter value must have dashes
        // in the same places.
        if (!string.IsNullOrWhiteSpace(r.FilterTaxId)) query = query.Where(e => e.TaxId == r.FilterTaxId);
        if (!string.IsNullOrWhiteSpace(r.FilterGroupNpi)) query = query.Where(e => e.GroupNpi == r.FilterGroupNpi);
        if (r.FilterType.HasValue) query = query.Where(e => e.Type == r.FilterType);
        if (!string.IsNullOrWhiteSpace(r.FilterCreatedBy)) query = query.Where(e => e.CreatedBy == r.FilterCreatedBy);
        // The lower bound is converted to UTC and is inclusive. The upper bound is exclusive, at
        // whatever CodeSetQueryExtensions.CreatedEnd returns for the To date.
        if (r.FilterCreatedFrom.HasValue) query = query.Where(e => e.CreatedAt >= r.FilterCreatedFrom.Value.ToUniversalTime());
        if (r.FilterCreatedTo is { } to) query = query.Where(e => e.CreatedAt < CodeSetQueryExtensions.CreatedEnd(to));
        // Keeps only entities linked to the given provider or location through their navigation
        // collections.
        if (r.EntityProviderId.HasValue) query = query.Where(e => e.Providers.Any(p => p.Id == r.EntityProviderId));
        if (r.EntityLocationId.HasValue) query = query.Where(e => e.Locations.Any(l => l.Id == r.EntityLocationId));

        // When SortBy is missing or unknown, Sort falls back to descending order on the CreatedAt
        // key passed here, so the newest entities come first.
        var items = query.Search(r.Search, r.SearchField, r.SearchFields, SearchFields)
            .Sort(r.SortBy, r.SortOrder, SortKeys, e => e.CreatedAt)
            .Select(e => new EntityListItemDto
            {
                Id = e.Id,
                LegalName = e.LegalName,
                Dba = e.Dba,
                GroupNpi = e.GroupNpi,
                TaxId = e.TaxId,
                Type = e.Type,
                Specialties = e.Specialties,
                Status = e.Status,
                LocationsCount = e.Locations.Count,
                ProvidersCount = e.Providers.Count,
                CreatedAt = e.CreatedAt,
                CreatedBy = e.CreatedBy,
            });
        // Paging and the database round trip both happen inside CreateAsync, which receives the
        // composed query without it having been run.
        return PaginatedList<EntityListItemDto>.CreateAsync(items, r.PageNumber, r.PageSize, cancellationToken);
    }
}
