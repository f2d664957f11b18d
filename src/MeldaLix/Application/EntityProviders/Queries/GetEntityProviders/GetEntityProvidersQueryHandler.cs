/*
 * Builds a filtered, searched, sorted and paged provider list for the current organization. Each
 * filter that is set adds a Where clause to one query. The shared Search and Sort extensions then
 * apply with the two key maps below, and the projection to list rows is composed before
 * PaginatedList.CreateAsync pages it.
 */
using System.Linq.Expressions;
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Entities;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.EntityProviders.Queries.GetEntityProviders;

/// <summary>Lists the caller's organization's providers, optionally those linked (or not) to one entity.</summary>
public class GetEntityProvidersQueryHandler : IRequestHandler<GetEntityProvidersQuery, PaginatedList<EntityProviderListItemDto>>
{
    /// <summary>
    /// Fields a search may name, matched case-insensitively; physicianName and providerName both
    /// search the provider name.
    /// </summary>
    private static readonly Dictionary<string, Expression<Func<EntityProvider, string?>>> SearchFields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["providerName"] = p => p.ProviderName,
        ["physicianName"] = p => p.ProviderName,
        ["npi"] = p => p.Npi,
        ["ssn"] = p => p.Ssn,
    };

    /// <summary>
    /// Sort keys, also matched case-insensitively. Values are boxed as object so that strings,
    /// enums, flags, counts and dates can share one map.
    /// </summary>
    private static readonly Dictionary<string, Expression<Func<EntityProvider, object?>>> SortKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["providerName"] = p => p.ProviderName,
        ["physicianName"] = p => p.ProviderName,
        ["npi"] = p => p.Npi,
        ["ssn"] = p => p.Ssn,
        ["credential"] = p => p.Credential,
        ["specialty"] = p => p.PrimarySpecialty,
        ["status"] = p => p.IsActive,
        ["linkedFacilitiesCount"] = p => p.Entities.Count,
        ["createdOnUtc"] = p => p.CreatedAt,
        ["modifiedOnUtc"] = p => p.UpdatedAt,
    };

    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public GetEntityProvidersQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<PaginatedList<EntityProviderListItemDto>> Handle(GetEntityProvidersQuery r, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        var query = _db.EntityProviders.Where(p => p.OrganizationId == orgId);
        // EntityId keeps providers linked to that entity, and NotLinkedToEntityId keeps the
        // providers not linked to it; each adds its own condition when set.
        if (r.EntityId.HasValue) query = query.Where(p => p.Entities.Any(e => e.Id == r.EntityId));
        if (r.NotLinkedToEntityId.HasValue) query = query.Where(p => !p.Entities.Any(e => e.Id == r.NotLinkedToEntityId));
        if (r.IsActive.HasValue) query = query.Where(p => p.IsActive == r.IsActive);
        // The name filter is a whole-value, case-insensitive match: 'smith' finds 'Smith' but not
        // 'John Smith'. The NPI and creator filters match exactly.
        if (!string.IsNullOrWhiteSpace(r.FilterProviderName)) query = query.Where(p => p.ProviderName.ToLower() == r.FilterProviderName.ToLower());
        if (!string.IsNullOrWhiteSpace(r.FilterNpi)) query = query.Where(p => p.Npi == r.FilterNpi);
        if (r.FilterProviderType.HasValue) query = query.Where(p => p.Credential == r.FilterProviderType);
        if (r.FilterPrimarySpecialty.HasValue) query = query.Where(p => p.PrimarySpecialty == r.FilterPrimarySpecialty);
        if (!string.IsNullOrWhiteSpace(r.FilterCreatedBy)) query = query.Where(p => p.CreatedBy == r.FilterCreatedBy);
        // The lower bound is converted with ToUniversalTime before the comparison. The upper bound
        // passes through CodeSetQueryExtensions.CreatedEnd and is compared with <, so it is
        // exclusive.
        if (r.FilterCreatedFrom.HasValue) query = query.Where(p => p.CreatedAt >= r.FilterCreatedFrom.Value.ToUniversalTime());
        if (r.FilterCreatedTo is { } to) query = query.Where(p => p.CreatedAt < CodeSetQueryExtensions.CreatedEnd(to));

        // Search and Sort run before the projection, so their key expressions apply to
        // EntityProvider. Entity legal names and link counts are then read in the same projection.
        var items = query.Search(r.Search, r.SearchField, r.SearchFields, SearchFields)
            .Sort(r.SortBy, r.SortOrder, SortKeys, p => p.CreatedAt)
            .Select(p => new EntityProviderListItemDto
            {
                Id = p.Id,
                ProviderName = p.ProviderName,
                Npi = p.Npi,
                Ssn = p.Ssn,
                Credential = p.Credential,
                PrimarySpecialty = p.PrimarySpecialty,
                IsActive = p.IsActive,
                LinkedFacilitiesCount = p.Entities.Count,
                EntityNames = p.Entities.Select(e => e.LegalName).ToList(),
                CreatedAt = p.CreatedAt,
                CreatedBy = p.CreatedBy,
            });
        return await PaginatedList<EntityProviderListItemDto>.CreateAsync(items, r.PageNumber, r.PageSize, cancellationToken);
    }
}
