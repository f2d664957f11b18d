/*
 * Returns every distinct non-null State found on fee schedules, sorted alphabetically. There is no
 * organization filter, so states from all organizations appear.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Queries.FeeSchedules;

/// <summary>The distinct states of fee schedules across all tenants.</summary>
public record GetStateListQuery : IRequest<Result<List<string>>>;

public class GetStateListQueryHandler(IApplicationDbContext db) : IRequestHandler<GetStateListQuery, Result<List<string>>>
{
    /// <summary>
    /// Filtering, Distinct and OrderBy all run in the database. The result is an empty list when no
    /// schedule has a state.
    /// </summary>
    public async Task<Result<List<string>>> Handle(GetStateListQuery request, CancellationToken ct) =>
        await db.FeeSchedules.Where(s => s.State != null).Select(s => s.State!).Distinct().OrderBy(s => s).ToListAsync(ct);
}
