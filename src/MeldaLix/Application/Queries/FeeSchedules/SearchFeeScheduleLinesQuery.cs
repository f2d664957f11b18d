/*
 * Searches fee schedule lines across the caller's organization's active schedules. The handler
 * starts from lines whose schedule belongs to the organization and has Active status. It adds one
 * Where for each filter the request supplies and applies the free-text search. It then hands the
 * query to FeeScheduleLineDto.PageAsync for paging and projection. Every filter only narrows the
 * result.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Entities;
using MeldaLix.Application.FeeSchedules;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLines;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Queries.FeeSchedules;

/// <summary>Lines of all the organization's active schedules, filtered by code, modifier, ZIP, category or state.</summary>
public record SearchFeeScheduleLinesQuery : IRequest<Result<PaginatedList<FeeScheduleLineDto>>>
{
    public string? Search { get; init; }
    public string? CptHcpcs { get; init; }
    public string? Modifier { get; init; }
    public string? Zip { get; init; }
    public FeeScheduleCategory? Category { get; init; }
    public string? State { get; init; }
    public Guid? FeeScheduleId { get; init; }
    /// <summary>
    /// These defaults give the first page of 10 rows when the caller sends no paging values.
    /// </summary>
    public int PageNumber { get; init; } = 1;
    public int PageSize { get; init; } = 10;
}

public class SearchFeeScheduleLinesQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<SearchFeeScheduleLinesQuery, Result<PaginatedList<FeeScheduleLineDto>>>
{
    public async Task<Result<PaginatedList<FeeScheduleLineDto>>> Handle(SearchFeeScheduleLinesQuery r, CancellationToken ct)
    {
        var orgId = await currentOrg.RequireOrganizationAsync(ct);
        // The organization and Active conditions are applied first and unconditionally. Every
        // later filter is another Where, so none of them can bring in lines of other organizations
        // or inactive schedules.
        var q = db.FeeScheduleLines.Where(l => l.FeeSchedule!.OrganizationId == orgId && l.FeeSchedule.Status == FeeScheduleStatus.Active);
        // Each text filter passes through FeeScheduleRules.Norm and is then tested by Length, so a
        // filter whose normalized value is empty is skipped.
        var (cpt, modifier, zip, state) = (FeeScheduleRules.Norm(r.CptHcpcs), FeeScheduleRules.Norm(r.Modifier), FeeScheduleRules.Norm(r.Zip), FeeScheduleRules.Norm(r.State));
        if (cpt.Length > 0) q = q.Where(l => l.CptHcpcs == cpt);
        if (modifier.Length > 0) q = q.Where(l => l.Modifier == modifier);
        // ZIP matching runs in reverse. A line applies when its stored Zip is empty or is a prefix
        // of the requested ZIP. For example, a line with Zip 902 matches a request for 90210, a
        // line with empty Zip matches any request, and a line with 90210 does not match a request
        // for 902.
        if (zip.Length > 0) q = q.Where(l => l.Zip == "" || zip.StartsWith(l.Zip));
        if (state.Length > 0) q = q.Where(l => l.FeeSchedule!.State == state);
        if (r.Category is { } category) q = q.Where(l => l.FeeSchedule!.Category == category);
        if (r.FeeScheduleId is { } id) q = q.Where(l => l.FeeScheduleId == id);
        // Free-text search is layered on the already filtered query, using the fields listed in
        // FeeScheduleLineDto.SearchFields.
        q = q.Search(r.Search, null, null, FeeScheduleLineDto.SearchFields);
        return await FeeScheduleLineDto.PageAsync(db, orgId, q, r.PageNumber, r.PageSize, ct);
    }
}
