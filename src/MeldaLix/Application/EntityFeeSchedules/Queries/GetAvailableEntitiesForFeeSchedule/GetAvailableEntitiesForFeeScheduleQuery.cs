/*
 * Lists the current organization's entities that do not yet have a fee schedule, ordered by legal
 * name, each given as Id, legal name and DBA.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetAvailableEntitiesForFeeSchedule;

/// <summary>The organization's entities that have no fee schedule yet, by name.</summary>
public record GetAvailableEntitiesForFeeScheduleQuery : IRequest<List<AvailableEntityDto>>;

public record AvailableEntityDto(Guid Id, string Name, string? Dba);

public class GetAvailableEntitiesForFeeScheduleQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetAvailableEntitiesForFeeScheduleQuery, List<AvailableEntityDto>>
{
    public async Task<List<AvailableEntityDto>> Handle(GetAvailableEntitiesForFeeScheduleQuery request, CancellationToken ct)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(ct);
        // The Any test over EntityFeeSchedules is written inside the same query, so entities that
        // already have a schedule are excluded in the database and no schedule rows are loaded.
        return await db.Entities.Where(e => e.OrganizationId == orgId && !db.EntityFeeSchedules.Any(s => s.EntityId == e.Id))
            .OrderBy(e => e.LegalName).Select(e => new AvailableEntityDto(e.Id, e.LegalName, e.Dba)).ToListAsync(ct);
    }
}
