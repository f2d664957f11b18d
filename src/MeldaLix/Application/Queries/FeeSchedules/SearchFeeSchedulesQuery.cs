/*
 * Accepts the v1 search body and forwards it to GetFeeSchedulesQuery through the mediator,
 * returning that query's paginated result unchanged.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeSchedules;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Queries.FeeSchedules;

/// <summary>The v1 search body: the list's main filters, sort and paging (the list query does the work).</summary>
public record SearchFeeSchedulesQuery : IRequest<Result<PaginatedList<FeeScheduleDto>>>
{
    public FeeScheduleCategory? Category { get; init; }
    public string? State { get; init; }
    public FeeScheduleStatus? Status { get; init; }
    public int? Year { get; init; }
    public string? Search { get; init; }
    public string? SortBy { get; init; }
    public string? SortOrder { get; init; }
    /// <summary>
    /// Unlike the init-only filters, PageNumber and PageSize are settable, and they default to page
    /// 1 of 10.
    /// </summary>
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 10;
}

public class SearchFeeSchedulesQueryHandler(ISender sender) : IRequestHandler<SearchFeeSchedulesQuery, Result<PaginatedList<FeeScheduleDto>>>
{
    public async Task<Result<PaginatedList<FeeScheduleDto>>> Handle(SearchFeeSchedulesQuery r, CancellationToken ct) =>
        await sender.Send(new GetFeeSchedulesQuery(r.Category, r.State, r.Status, r.Year, r.Search, null, null, r.SortBy, r.SortOrder,
            null, null, null, null, null, null, null, null, null, null, null, r.PageNumber, r.PageSize), ct);
}
