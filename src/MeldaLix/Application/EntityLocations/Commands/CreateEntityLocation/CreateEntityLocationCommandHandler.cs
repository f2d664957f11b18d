/*
 * Creates a location for the current organization after validating it and resolving its entity
 * ids. Handle checks that there is an organization context, then applies the field rules, then
 * resolves ids through FindEntitiesAsync before it adds and saves. The update handler reuses
 * FindEntitiesAsync.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Entities;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityLocations.Commands.CreateEntityLocation;

/// <summary>Creates a location of the caller's organization linked to the given entities of that organization.</summary>
public class CreateEntityLocationCommandHandler : IRequestHandler<CreateEntityLocationCommand, Result<Guid>>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public CreateEntityLocationCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result<Guid>> Handle(CreateEntityLocationCommand r, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // A missing organization context is reported as a validation error rather than as
        // NotFound.
        if (orgId == null)
            return Result<Guid>.Invalid(new[] { "Organization context required." }.ToValidationErrors());
        var errors = EntityRules.Location(r.LocationName, r.LocationType, r.PosCode);
        if (errors.Count > 0)
            return Result<Guid>.Invalid(errors.ToValidationErrors());
        // Any requested id that does not belong to this organization makes the whole request
        // NotFound, and nothing is saved.
        var entities = await FindEntitiesAsync(_db, orgId.Value, r.EntityIds, cancellationToken);
        if (entities == null)
            return Result<Guid>.NotFound();

        var location = new EntityLocation
        {
            OrganizationId = orgId.Value,
            LocationName = r.LocationName.Trim(),
            LocationType = r.LocationType,
            PosCode = r.PosCode,
            PhysicalAddress = r.PhysicalAddress,
            IsActive = r.IsActive,
            Entities = entities,
        };
        _db.EntityLocations.Add(location);
        await _db.SaveChangesAsync(cancellationToken);
        // The id is read after SaveChangesAsync, once the saved entity holds its key.
        return Result<Guid>.Success(location.Id);
    }

    /// <summary>The organization's entities with the given ids; null when any id is not one of them.</summary>
    internal static async Task<List<Entity>?> FindEntitiesAsync(IApplicationDbContext db, Guid orgId, Guid[]? ids, CancellationToken cancellationToken)
    {
        // Removing duplicates keeps the count check correct: [A, A] becomes [A], which matches one
        // row. A null or empty array becomes empty, matches zero rows, and yields an empty list,
        // so a location with no entities is allowed.
        ids = (ids ?? Array.Empty<Guid>()).Distinct().ToArray();
        var entities = await db.Entities.Where(e => e.OrganizationId == orgId && ids.Contains(e.Id)).ToListAsync(cancellationToken);
        // Comparing counts catches ids that are unknown or belong to another organization without
        // needing to report which one failed.
        return entities.Count == ids.Length ? entities : null;
    }
}
