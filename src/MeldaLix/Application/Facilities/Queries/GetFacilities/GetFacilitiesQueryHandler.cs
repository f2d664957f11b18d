/*
 * Lists one organization's facilities a page at a time. The request's organization Id always
 * narrows the query, each optional filter adds a condition, then search and sort look up client
 * field names in the two tables below, and rows are projected to list DTOs. The query stays an
 * IQueryable until PaginatedList.CreateAsync pages it.
 */
using System.Linq.Expressions;
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Entities;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.Facilities.Queries.GetFacilities;

public class GetFacilitiesQueryHandler : IRequestHandler<GetFacilitiesQuery, PaginatedList<FacilityListItemDto>>
{
    /// <summary>
    /// Columns that free-text search may target, keyed by client field name; the comparer ignores
    /// case, so "ZIPCODE" and "zipCode" find the same entry.
    /// </summary>
    private static readonly Dictionary<string, Expression<Func<Facility, string?>>> SearchFields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["name"] = f => f.Name,
        ["facilityType"] = f => f.FacilityType,
        ["address"] = f => f.AddressLine1,
        ["zipCode"] = f => f.ZipCode,
        ["posCode"] = f => f.PosCode,
        ["entityName"] = f => f.Entity!.LegalName,
    };

    /// <summary>
    /// Sort columns, which add IsActive, CreatedBy and two aliases for CreatedAt (createdOn and
    /// createdAt) to the search columns; object? lets one table hold string, bool and DateTime
    /// keys.
    /// </summary>
    private static readonly Dictionary<string, Expression<Func<Facility, object?>>> SortKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["name"] = f => f.Name,
        ["facilityType"] = f => f.FacilityType,
        ["address"] = f => f.AddressLine1,
        ["zipCode"] = f => f.ZipCode,
        ["posCode"] = f => f.PosCode,
        ["entityName"] = f => f.Entity!.LegalName,
        ["isActive"] = f => f.IsActive,
        ["createdBy"] = f => f.CreatedBy,
        ["createdOn"] = f => f.CreatedAt,
        ["createdAt"] = f => f.CreatedAt,
    };

    private readonly IApplicationDbContext _db;

    public GetFacilitiesQueryHandler(IApplicationDbContext db) => _db = db;

    public Task<PaginatedList<FacilityListItemDto>> Handle(GetFacilitiesQuery r, CancellationToken cancellationToken)
    {
        var query = _db.Facilities.Where(f => f.OrganizationId == r.OrganizationId);
        if (r.EntityId.HasValue) query = query.Where(f => f.EntityId == r.EntityId);
        if (r.IsActive.HasValue) query = query.Where(f => f.IsActive == r.IsActive);
        // Name, type and address ignore case by lowering both sides, but they still need an exact
        // match; POS code and creator below compare as given.
        if (!string.IsNullOrWhiteSpace(r.FilterName)) query = query.Where(f => f.Name.ToLower() == r.FilterName.ToLower());
        if (!string.IsNullOrWhiteSpace(r.FilterFacilityType)) query = query.Where(f => f.FacilityType.ToLower() == r.FilterFacilityType.ToLower());
        if (!string.IsNullOrWhiteSpace(r.FilterAddress)) query = query.Where(f => f.AddressLine1.ToLower() == r.FilterAddress.ToLower());
        if (!string.IsNullOrWhiteSpace(r.FilterPosCode)) query = query.Where(f => f.PosCode == r.FilterPosCode);
        if (!string.IsNullOrWhiteSpace(r.FilterCreatedBy)) query = query.Where(f => f.CreatedBy == r.FilterCreatedBy);
        // The lower bound is converted to UTC and is inclusive; the upper bound goes through
        // CreatedEnd and is exclusive.
        if (r.FilterCreatedFrom.HasValue) query = query.Where(f => f.CreatedAt >= r.FilterCreatedFrom.Value.ToUniversalTime());
        if (r.FilterCreatedTo is { } to) query = query.Where(f => f.CreatedAt < CodeSetQueryExtensions.CreatedEnd(to));

        // Search and Sort look up the client's field names in the tables above, and CreatedAt is
        // passed as the extra key expression.
        var items = query.Search(r.Search, r.SearchField, r.SearchFields, SearchFields)
            .Sort(r.SortBy, r.SortOrder, SortKeys, f => f.CreatedAt)
            .Select(f => new FacilityListItemDto
            {
                Id = f.Id,
                Name = f.Name,
                FacilityType = f.FacilityType,
                AddressLine1 = f.AddressLine1,
                AddressLine2 = f.AddressLine2,
                ZipCode = f.ZipCode,
                EntityId = f.EntityId,
                EntityName = f.Entity!.LegalName,
                PosCode = f.PosCode,
                IsActive = f.IsActive,
                CreatedAt = f.CreatedAt,
                CreatedBy = f.CreatedBy,
            });
        return PaginatedList<FacilityListItemDto>.CreateAsync(items, r.PageNumber, r.PageSize, cancellationToken);
    }
}
