/*
 * Lists the current organization's ZIP-geo mappings a page at a time. Exact filters for category,
 * state, year and active come first, then a ZIP prefix. Text searches over fixed field groups and
 * the caller's own search follow. Sorting uses CreatedAt as fallback, and the shared projection
 * and paging come last.
 */
using System.Linq.Expressions;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Entities;
using MeldaLix.Application.FeeSchedules;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeSchedules;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappings;

/// <summary>The organization's mappings; filterStateZip matches state or ZIP, filterGeo and filterMappingName the geo code, case-mix group or description.</summary>
public class GetZipGeoMappingsQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetZipGeoMappingsQuery, PaginatedList<ZipGeoMappingDto>>
{
    /// <summary>
    /// Field names are matched ignoring case. The fixed field lists passed below use them, and the
    /// lookups handler offers them as search options.
    /// </summary>
    public static readonly Dictionary<string, Expression<Func<ZipGeoMapping, string?>>> SearchFields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["State"] = m => m.State, ["Zip"] = m => m.Zip, ["GeoCode"] = m => m.GeoCode, ["CaseMixGroupCode"] = m => m.CaseMixGroupCode,
        ["Description"] = m => m.Description
    };

    /// <summary>
    /// Sort names are matched ignoring case, and the lookups handler offers them as sort options.
    /// </summary>
    public static readonly Dictionary<string, Expression<Func<ZipGeoMapping, object?>>> SortKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["FsCategory"] = m => m.FsCategory, ["State"] = m => m.State, ["Zip"] = m => m.Zip, ["Year"] = m => m.Year, ["GeoCode"] = m => m.GeoCode,
        ["CaseMixGroupCode"] = m => m.CaseMixGroupCode, ["Description"] = m => m.Description, ["IsActive"] = m => m.IsActive, ["CreatedAt"] = m => m.CreatedAt
    };

    public async Task<PaginatedList<ZipGeoMappingDto>> Handle(GetZipGeoMappingsQuery r, CancellationToken ct)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(ct);
        var q = db.ZipGeoMappings.AsNoTracking().Where(m => m.OrganizationId == orgId);
        // State and ZIP go through the same Norm that Apply uses for stored values, so the
        // comparisons below line up.
        var (state, zip) = (FeeScheduleRules.Norm(r.State), FeeScheduleRules.Norm(r.Zip));
        if (r.FsCategory is { } category) q = q.Where(m => m.FsCategory == category);
        if (state.Length > 0) q = q.Where(m => m.State == state);
        // A prefix match, so "021" finds 02138.
        if (zip.Length > 0) q = q.Where(m => m.Zip.StartsWith(zip));
        if (r.Year is { } year) q = q.Where(m => m.Year == year);
        if (r.Active is { } active) q = q.Where(m => m.IsActive == active);
        // Each Search narrows the previous result, so every given text must match. FilterGeo and
        // FilterMappingName search the same three fields.
        q = q.Search(r.FilterStateZip, "State,Zip", null, SearchFields)
            .Search(r.FilterGeo, "GeoCode,CaseMixGroupCode,Description", null, SearchFields)
            .Search(r.FilterMappingName, "GeoCode,CaseMixGroupCode,Description", null, SearchFields)
            .Search(r.Search, r.SearchField, r.SearchFields, SearchFields)
            .Sort(r.SortBy, r.SortOrder, SortKeys, m => m.CreatedAt);
        return await PaginatedList<ZipGeoMappingDto>.CreateAsync(q.Select(ZipGeoMappingRules.Projection), r.PageNumber, r.PageSize, ct);
    }
}
