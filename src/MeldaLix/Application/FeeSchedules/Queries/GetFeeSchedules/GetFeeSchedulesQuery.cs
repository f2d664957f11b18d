/*
 * Lists an organization's fee schedules one page at a time. The handler starts from the current
 * organization's rows and narrows them by each filter the query carries. It then applies free-text
 * search and sorting through the SearchFields and SortKeys dictionaries. Last, it projects the
 * rows to FeeScheduleDto with Projection before paging. Filters combine with AND, and a filter
 * left null or blank adds no condition.
 */
using System.Linq.Expressions;
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Entities;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeSchedules;

/// <summary>
/// Every filter is optional; only PageNumber and PageSize always carry a value. Year and
/// FilterEffectiveYear, and also State and FilterState, are pairs that the handler applies
/// independently of each other.
/// </summary>
public record GetFeeSchedulesQuery(
    FeeScheduleCategory? Category, string? State, FeeScheduleStatus? Status, int? Year, string? Search, string? SearchField, string? SearchFields,
    string? SortBy, string? SortOrder, string? FilterScheduleCode, string? FilterAdoptFeeScheduleId, string? FilterState,
    FeeScheduleGeoType? FilterGeoType, string? FilterGeoCode, string? FilterGeoName, BillingType? FilterBillingType, int? FilterEffectiveYear,
    string? FilterCreatedBy, DateTime? FilterCreatedFrom, DateTime? FilterCreatedTo, int PageNumber, int PageSize)
    : IRequest<PaginatedList<FeeScheduleDto>>;

public record FeeScheduleDto
{
    public Guid Id { get; init; }
    public string ScheduleCode { get; init; } = string.Empty;
    public FeeScheduleCategory Category { get; init; }
    public string? State { get; init; }
    public FeeScheduleGeoType GeoType { get; init; }
    public string GeoCode { get; init; } = string.Empty;
    public string GeoName { get; init; } = string.Empty;
    public BillingType BillingType { get; init; }
    public List<int> Years { get; init; } = new();
    public List<int> Quarters { get; init; } = new();
    public CalculationModel CalculationModel { get; init; }
    public string? AdoptFeeScheduleId { get; init; }
    public decimal MultiplierPct { get; init; }
    public FeeScheduleCategory? FallbackCategory { get; init; }
    public FeeScheduleStatus Status { get; init; }
    public string? Source { get; init; }
    public string? Notes { get; init; }
    public int LineCount { get; init; }
    public DateTime CreatedAt { get; init; }
    public string? CreatedBy { get; init; }
    public DateTime? UpdatedAt { get; init; }

    /// <summary>
    /// Kept as an expression tree so the query provider can translate it, which lets LineCount come
    /// from a count in the query instead of from loaded lines.
    /// </summary>
    public static readonly Expression<Func<FeeSchedule, FeeScheduleDto>> Projection = s => new FeeScheduleDto
    {
        Id = s.Id, ScheduleCode = s.ScheduleCode, Category = s.Category, State = s.State, GeoType = s.GeoType, GeoCode = s.GeoCode,
        GeoName = s.GeoName, BillingType = s.BillingType, Years = s.Years, Quarters = s.Quarters, CalculationModel = s.CalculationModel,
        AdoptFeeScheduleId = s.AdoptFeeScheduleId, MultiplierPct = s.MultiplierPct, FallbackCategory = s.FallbackCategory, Status = s.Status,
        Source = s.Source, Notes = s.Notes, LineCount = s.Lines.Count, CreatedAt = s.CreatedAt, CreatedBy = s.CreatedBy, UpdatedAt = s.UpdatedAt
    };
}

public class GetFeeSchedulesQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetFeeSchedulesQuery, PaginatedList<FeeScheduleDto>>
{
    /// <summary>
    /// Names a caller may pass as search fields, matched ignoring case, so "geocode" selects
    /// GeoCode.
    /// </summary>
    public static readonly Dictionary<string, Expression<Func<FeeSchedule, string?>>> SearchFields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ScheduleCode"] = s => s.ScheduleCode, ["State"] = s => s.State, ["GeoCode"] = s => s.GeoCode, ["GeoName"] = s => s.GeoName,
        ["AdoptFeeScheduleId"] = s => s.AdoptFeeScheduleId, ["Source"] = s => s.Source, ["Notes"] = s => s.Notes, ["CreatedBy"] = s => s.CreatedBy
    };

    /// <summary>
    /// Sort names are matched ignoring case. CreatedDate is an alias that sorts by CreatedAt,
    /// exactly as CreatedAt does. Values are typed object so keys of different types fit in one
    /// dictionary.
    /// </summary>
    public static readonly Dictionary<string, Expression<Func<FeeSchedule, object?>>> SortKeys = new(StringComparer.OrdinalIgnoreCase)
    {
        ["ScheduleCode"] = s => s.ScheduleCode, ["Category"] = s => s.Category, ["State"] = s => s.State, ["GeoType"] = s => s.GeoType,
        ["GeoCode"] = s => s.GeoCode, ["GeoName"] = s => s.GeoName, ["BillingType"] = s => s.BillingType, ["AdoptFeeScheduleId"] = s => s.AdoptFeeScheduleId,
        ["MultiplierPct"] = s => s.MultiplierPct, ["Status"] = s => s.Status, ["CreatedBy"] = s => s.CreatedBy, ["CreatedAt"] = s => s.CreatedAt,
        ["CreatedDate"] = s => s.CreatedAt, ["UpdatedAt"] = s => s.UpdatedAt
    };

    public async Task<PaginatedList<FeeScheduleDto>> Handle(GetFeeSchedulesQuery r, CancellationToken ct)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(ct);
        // AsNoTracking because rows are only read; the organization condition comes first so every
        // later filter works inside one organization.
        var q = db.FeeSchedules.AsNoTracking().Where(s => s.OrganizationId == orgId);
        if (r.Category is { } category) q = q.Where(s => s.Category == category);
        if (r.Status is { } status) q = q.Where(s => s.Status == status);
        if (r.FilterGeoType is { } geoType) q = q.Where(s => s.GeoType == geoType);
        if (r.FilterBillingType is { } billing) q = q.Where(s => s.BillingType == billing);
        // OfType<int> drops the null years, and each remaining year adds its own condition. With
        // Year 2024 and FilterEffectiveYear 2025, only schedules whose Years hold both values
        // pass.
        foreach (var year in new[] { r.Year, r.FilterEffectiveYear }.OfType<int>())
            q = q.Where(s => s.Years.Contains(year));
        // Blank values are skipped; the rest are trimmed and lower-cased and compared with the
        // lower-cased State, so " TX " matches "Tx". Schedules with no State fail any state
        // filter.
        foreach (var state in new[] { r.State, r.FilterState }.Where(v => !string.IsNullOrWhiteSpace(v)).Select(v => v!.Trim().ToLower()))
            q = q.Where(s => s.State != null && s.State.ToLower() == state);
        // Each of these calls is a no-op when its filter text is blank.
        q = Contains(q, s => s.ScheduleCode, r.FilterScheduleCode);
        q = Contains(q, s => s.AdoptFeeScheduleId, r.FilterAdoptFeeScheduleId);
        q = Contains(q, s => s.GeoCode, r.FilterGeoCode);
        q = Contains(q, s => s.GeoName, r.FilterGeoName);
        q = Contains(q, s => s.CreatedBy, r.FilterCreatedBy);
        // The lower bound is inclusive and is compared after the given time is converted to UTC.
        if (r.FilterCreatedFrom is { } from) q = q.Where(s => s.CreatedAt >= from.ToUniversalTime());
        // The upper bound is exclusive, at the moment CreatedEnd derives from the given date.
        if (r.FilterCreatedTo is { } to) q = q.Where(s => s.CreatedAt < CodeSetQueryExtensions.CreatedEnd(to));
        // Search runs before Sort, and CreatedAt is handed to Sort as its fallback key.
        q = q.Search(r.Search, r.SearchField, r.SearchFields, SearchFields).Sort(r.SortBy, r.SortOrder, SortKeys, s => s.CreatedAt);
        // The projection is applied after filtering and sorting, so CreateAsync pages the DTO
        // query for the requested page.
        return await PaginatedList<FeeScheduleDto>.CreateAsync(q.Select(FeeScheduleDto.Projection), r.PageNumber, r.PageSize, ct);
    }

    /// <summary>Keeps rows whose field contains the text, case-insensitively; no text keeps all.</summary>
    public static IQueryable<T> Contains<T>(IQueryable<T> q, Expression<Func<T, string?>> field, string? text) =>
        string.IsNullOrWhiteSpace(text) ? q : q.Search(text, "f", null, new Dictionary<string, Expression<Func<T, string?>>> { ["f"] = field });
}
