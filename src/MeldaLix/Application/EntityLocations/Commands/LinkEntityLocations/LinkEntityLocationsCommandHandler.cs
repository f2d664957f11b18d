/*
 * Links existing locations to one entity of the current organization. An empty id list is rejected
 * first. If the entity or any location is missing in the organization, the result is NotFound.
 * Only locations not yet linked are added, and the count added is returned.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityLocations.Commands.LinkEntityLocations;

public class LinkEntityLocationsCommandHandler : IRequestHandler<LinkEntityLocationsCommand, Result<int>>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public LinkEntityLocationsCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result<int>> Handle(LinkEntityLocationsCommand request, CancellationToken cancellationToken)
    {
        // Duplicates are removed before the count check, so [L1, L1] counts as one location.
        var ids = (request.EntityLocationIds ?? Array.Empty<Guid>()).Distinct().ToArray();
        if (ids.Length == 0)
            return Result<int>.Invalid(new[] { "Select at least one location." }.ToValidationErrors());
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        var entity = await _db.Entities.Include(e => e.Locations)
            .FirstOrDefaultAsync(e => e.Id == request.EntityId && e.OrganizationId == orgId, cancellationToken);
        var locations = await _db.EntityLocations.Where(l => l.OrganizationId == orgId && ids.Contains(l.Id)).ToListAsync(cancellationToken);
        // One unknown id, or one belonging to another organization, fails the whole request, and
        // no links are made.
        if (entity == null || locations.Count != ids.Length)
            return Result<int>.NotFound();

        // Already-linked locations are skipped, which makes repeats harmless. If the entity has L1
        // and the request sends L1 and L2, only L2 is added and the result is 1.
        var added = locations.Where(l => entity.Locations.All(x => x.Id != l.Id)).ToList();
        entity.Locations.AddRange(added);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<int>.Success(added.Count);
    }
}
