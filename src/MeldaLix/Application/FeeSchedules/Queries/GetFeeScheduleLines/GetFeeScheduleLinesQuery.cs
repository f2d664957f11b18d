/*
 * Pages through the lines of one schedule. The handler checks that the schedule belongs to the
 * current organization, filters its lines with the shared Search extension over the SearchFields
 * map, and PageAsync orders them and projects each one to a FeeScheduleLineDto. The projection
 * fills Description from the organization's CPT/HCPCS codes inside the same query.
 */
using System.Linq.Expressions;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Entities;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLines;

/// <summary>
/// PageNumber and PageSize go straight to PaginatedList.CreateAsync; Search goes to the Search
/// extension.
/// </summary>
public record GetFeeScheduleLinesQuery(Guid FeeScheduleId, int PageNumber, int PageSize, string? Search) : IRequest<PaginatedList<FeeScheduleLineDto>>;

/// <summary>A line, with the description of its code from the organization's CPT/HCPCS codes.</summary>
public record FeeScheduleLineDto
{
    public Guid Id { get; init; }
    public Guid FeeScheduleId { get; init; }
    public string ScheduleCode { get; init; } = string.Empty;
    public string Zip { get; init; } = string.Empty;
    public string CptHcpcs { get; init; } = string.Empty;
    public string Modifier { get; init; } = string.Empty;
    /// <summary>
    /// Null when the organization has no CPT/HCPCS code equal to the line's code.
    /// </summary>
    public string? Description { get; init; }
    public decimal FeeAmount { get; init; }
    public decimal? Rv { get; init; }
    public PctcIndicator? PctcIndicator { get; init; }
    public decimal? Fee50th { get; init; }
    public decimal? Fee60th { get; init; }
    public decimal? Fee70th { get; init; }
    public decimal? Fee75th { get; init; }
    public decimal? Fee80th { get; init; }
    public decimal? Fee85th { get; init; }
    public decimal? Fee90th { get; init; }
    public decimal? Fee95th { get; init; }
    public DateTime CreatedAt { get; init; }
    public DateTime? UpdatedAt { get; init; }

    /// <summary>
    /// A method rather than a field, because the description subquery needs the context and
    /// organization id; it is translated into SQL as a correlated subquery that takes the first
    /// matching code.
    /// </summary>
    public static Expression<Func<FeeScheduleLine, FeeScheduleLineDto>> Projection(IApplicationDbContext db, Guid orgId) => l => new FeeScheduleLineDto
    {
        Id = l.Id, FeeScheduleId = l.FeeScheduleId, ScheduleCode = l.FeeSchedule!.ScheduleCode, Zip = l.Zip, CptHcpcs = l.CptHcpcs, Modifier = l.Modifier,
        Description = db.CptHcpcsCodes.Where(c => c.OrganizationId == orgId && c.Code == l.CptHcpcs).Select(c => c.ShortDescription).FirstOrDefault(),
        FeeAmount = l.FeeAmount, Rv = l.Rv, PctcIndicator = l.PctcIndicator, Fee50th = l.Fee50th, Fee60th = l.Fee60th, Fee70th = l.Fee70th,
        Fee75th = l.Fee75th, Fee80th = l.Fee80th, Fee85th = l.Fee85th, Fee90th = l.Fee90th, Fee95th = l.Fee95th, CreatedAt = l.CreatedAt, UpdatedAt = l.UpdatedAt
    };

    /// <summary>
    /// Keys are matched case-insensitively and map searchable names to line columns.
    /// </summary>
    public static readonly Dictionary<string, Expression<Func<FeeScheduleLine, string?>>> SearchFields = new(StringComparer.OrdinalIgnoreCase)
    {
        ["CptHcpcs"] = l => l.CptHcpcs, ["Modifier"] = l => l.Modifier, ["Zip"] = l => l.Zip
    };

    /// <summary>Lines ordered by code, modifier and ZIP, as a page of DTOs.</summary>
    public static Task<PaginatedList<FeeScheduleLineDto>> PageAsync(IApplicationDbContext db, Guid orgId, IQueryable<FeeScheduleLine> q,
        int pageNumber, int pageSize, CancellationToken ct) =>
        PaginatedList<FeeScheduleLineDto>.CreateAsync(q.OrderBy(l => l.CptHcpcs).ThenBy(l => l.Modifier).ThenBy(l => l.Zip).ThenBy(l => l.Id)
            .Select(Projection(db, orgId)), pageNumber, pageSize, ct);
}

public class GetFeeScheduleLinesQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetFeeScheduleLinesQuery, PaginatedList<FeeScheduleLineDto>>
{
    public async Task<PaginatedList<FeeScheduleLineDto>> Handle(GetFeeScheduleLinesQuery r, CancellationToken ct)
    {
        // The organization is required before anything is read.
        var orgId = await currentOrg.RequireOrganizationAsync(ct);
        // Loading through GetAsync makes a schedule of another organization read as not found,
        // rather than as an empty page.
        var schedule = await FeeScheduleRules.GetAsync(db, orgId, r.FeeScheduleId, ct);
        // The two null arguments are handed to Search as they are, next to the search text and the
        // field map.
        var q = db.FeeScheduleLines.AsNoTracking().Where(l => l.FeeScheduleId == schedule.Id)
            .Search(r.Search, null, null, FeeScheduleLineDto.SearchFields);
        // Paging orders by code, modifier and ZIP and then by Id, so rows with equal values still
        // keep a fixed order between pages.
        return await FeeScheduleLineDto.PageAsync(db, orgId, q, r.PageNumber, r.PageSize, ct);
    }
}
