/*
 * Lists every organization ordered by name, each with the number of fee schedules it owns, with no
 * tenant filter.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Queries.FeeSchedules;

/// <summary>All tenants (organizations) with their number of fee schedules, for the admin/marketplace view.</summary>
public record GetTenantListQuery : IRequest<Result<List<TenantDto>>>;

public record TenantDto(Guid Id, string Name, int FeeScheduleCount);

public class GetTenantListQueryHandler(IApplicationDbContext db) : IRequestHandler<GetTenantListQuery, Result<List<TenantDto>>>
{
    /// <summary>
    /// The count is a correlated subquery inside the projection, so it runs in the same database
    /// query. An organization with no schedules gets 0.
    /// </summary>
    public async Task<Result<List<TenantDto>>> Handle(GetTenantListQuery request, CancellationToken ct) =>
        await db.Organizations.OrderBy(o => o.Name)
            .Select(o => new TenantDto(o.Id, o.Name, db.FeeSchedules.Count(s => s.OrganizationId == o.Id))).ToListAsync(ct);
}
