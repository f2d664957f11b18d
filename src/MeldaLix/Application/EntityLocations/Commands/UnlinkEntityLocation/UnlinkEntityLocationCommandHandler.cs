/*
 * Removes a single link between an entity and a location of the current organization, leaving both
 * records in place. The entity is loaded with only that one location included. An empty result
 * means either the entity or the link does not exist.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityLocations.Commands.UnlinkEntityLocation;

public class UnlinkEntityLocationCommandHandler : IRequestHandler<UnlinkEntityLocationCommand, Result>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public UnlinkEntityLocationCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result> Handle(UnlinkEntityLocationCommand request, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // The filtered Include loads only the requested location, so the Clear below detaches just
        // that link and leaves the entity's other links untouched.
        var entity = await _db.Entities.Include(e => e.Locations.Where(l => l.Id == request.LocationId))
            .FirstOrDefaultAsync(e => e.Id == request.EntityId && e.OrganizationId == orgId, cancellationToken);
        // An empty Locations collection here means the location is not linked to this entity,
        // which is also reported as NotFound.
        if (entity == null || entity.Locations.Count == 0)
            return Result.NotFound();
        entity.Locations.Clear();
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
