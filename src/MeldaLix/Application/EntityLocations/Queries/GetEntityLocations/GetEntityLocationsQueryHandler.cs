/*
 * Builds one page of the current organization's locations. Handle scopes the query to the
 * organization and then applies each filter that was supplied. These include linked or not linked
 * to an entity, active state, exact-value field filters, and a created-date range whose lower
 * bound is inclusive and upper bound exclusive. Free-text search uses the SearchFields map and
 * ordering uses SortKeys, with CreatedAt passed as the last Sort argument. Rows are then projected
 * to list items, with the linked entity legal names, and CreateAsync counts and pages the result
 * in the database.
 */
using System.Linq.Expressions;
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Entities;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.EntityLocations.Queries.GetEntityLocations;

/// <summary>Lists the caller's organization's locations, optionally those linked (or not) to one entity.</summary>
public class GetEntityLocationsQueryHandler : IRequestHandler<GetEntityLocationsQuery, PaginatedList<EntityLocationListItemDto>>
{
    /// <summary>
    /// Keys are compared without regard to case, so "LocationName" and "locationname" both select
    /// the same column.
    /// </summary>
    private static readonly Dictionary<string, Expression<Func<EntityLocation, string?>>> SearchFields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["locationName"] = l => l.LocationName,
        ["posCode"] = l => l.PosCode,
        ["physicalAddress"] = l => l.PhysicalAddress,
    };

    /// <summary>
    /// Both createdOn and createdAt sort by CreatedAt, so either name is accepted from the request.
    /// </summary>
    private static readonly Dictionary<string, Expression<Func<EntityLocation, object?>>> SortKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["locationName"] = l => l.LocationName,
        ["locationType"] = l => l.LocationType,
        ["posCode"] = l => l.PosCode,
        ["physicalAddress"] = l => l.PhysicalAddress,
        ["isActive"] = l => l.IsActive,
        ["createdBy"] = l => l.CreatedBy,
        ["createdOn"] = l => l.CreatedAt,
        ["createdAt"] = l => l.CreatedAt,
    };

    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public GetEntityLocationsQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<PaginatedList<EntityLocationListItemDto>> Handle(GetEntityLocationsQuery r, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        var query = _db.EntityLocations.Where(l => l.OrganizationId == orgId);
        if (r.EntityId.HasValue) query = query.Where(l => l.Entities.Any(e => e.Id == r.EntityId));
        // Setting EntityId and NotLinkedToEntityId to the same id cancels out and returns no rows.
        if (r.NotLinkedToEntityId.HasValue) query = query.Where(l => !l.Entities.Any(e => e.Id == r.NotLinkedToEntityId));
        if (r.IsActive.HasValue) query = query.Where(l => l.IsActive == r.IsActive);
        // Whole-value equality with both sides lowered, so "Main Clinic" matches "main clinic" but
        // not "Main".
        if (!string.IsNullOrWhiteSpace(r.FilterLocationName)) query = query.Where(l => l.LocationName.ToLower() == r.FilterLocationName.ToLower());
        if (r.FilterLocationType.HasValue) query = query.Where(l => l.LocationType == r.FilterLocationType);
        // The POS code filter and the creator filter below compare the value as sent, without
        // lowering either side.
        if (!string.IsNullOrWhiteSpace(r.FilterPosCode)) query = query.Where(l => l.PosCode == r.FilterPosCode);
        // Rows with a null PhysicalAddress can never equal a non-blank filter, so they drop out
        // whenever this filter is set.
        if (!string.IsNullOrWhiteSpace(r.FilterPhysicalAddress)) query = query.Where(l => l.PhysicalAddress!.ToLower() == r.FilterPhysicalAddress.ToLower());
        if (!string.IsNullOrWhiteSpace(r.FilterCreatedBy)) query = query.Where(l => l.CreatedBy == r.FilterCreatedBy);
        // The lower bound is shifted to UTC and is inclusive; the upper bound on the next line
        // comes from CreatedEnd and is exclusive.
        if (r.FilterCreatedFrom.HasValue) query = query.Where(l => l.CreatedAt >= r.FilterCreatedFrom.Value.ToUniversalTime());
        if (r.FilterCreatedTo is { } to) query = query.Where(l => l.CreatedAt < CodeSetQueryExtensions.CreatedEnd(to));

        // Search and sorting run on the entity query before projection, so the selectors in both
        // maps still apply.
        var items = query.Search(r.Search, r.SearchField, r.SearchFields, SearchFields)
            .Sort(r.SortBy, r.SortOrder, SortKeys, l => l.CreatedAt)
            .Select(l => new EntityLocationListItemDto
            {
                Id = l.Id,
                LocationName = l.LocationName,
                LocationType = l.LocationType,
                PosCode = l.PosCode,
                PhysicalAddress = l.PhysicalAddress,
                IsActive = l.IsActive,
                EntityNames = l.Entities.Select(e => e.LegalName).ToList(),
                CreatedAt = l.CreatedAt,
                CreatedBy = l.CreatedBy,
            });
        return await PaginatedList<EntityLocationListItemDto>.CreateAsync(items, r.PageNumber, r.PageSize, cancellationToken);
    }
}
