/*
 * Updates a location of the current organization and replaces its entity links. The location is
 * loaded with its entities. The field rules are checked next, then the requested ids are resolved
 * through the create handler's FindEntitiesAsync. The fields and the link set are changed in
 * memory and saved together in one call.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Entities;
using MeldaLix.Application.EntityLocations.Commands.CreateEntityLocation;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityLocations.Commands.UpdateEntityLocation;

/// <summary>Updates a location and replaces its entity links with the given entities.</summary>
public class UpdateEntityLocationCommandHandler : IRequestHandler<UpdateEntityLocationCommand, Result>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public UpdateEntityLocationCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result> Handle(UpdateEntityLocationCommand r, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // The current entities are included so that Clear below can remove the existing links.
        var location = await _db.EntityLocations.Include(l => l.Entities)
            .FirstOrDefaultAsync(l => l.Id == r.Id && l.OrganizationId == orgId, cancellationToken);
        if (location == null)
            return Result.NotFound();
        // Validation runs after the existence check, so an unknown id returns NotFound even when
        // the fields are also invalid.
        var errors = EntityRules.Location(r.LocationName, r.LocationType, r.PosCode);
        if (errors.Count > 0)
            return Result.Invalid(errors.ToValidationErrors());
        // Ids are resolved within the location's own organization, and any foreign or unknown id
        // makes the result NotFound before anything changes.
        var entities = await CreateEntityLocationCommandHandler.FindEntitiesAsync(_db, location.OrganizationId, r.EntityIds, cancellationToken);
        if (entities == null)
            return Result.NotFound();

        location.LocationName = r.LocationName.Trim();
        location.LocationType = r.LocationType;
        location.PosCode = r.PosCode;
        location.PhysicalAddress = r.PhysicalAddress;
        location.IsActive = r.IsActive;
        // Clearing and then adding replaces the whole link set; an empty EntityIds therefore
        // leaves the location with no entities.
        location.Entities.Clear();
        location.Entities.AddRange(entities);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
