/*
 * Deletes a location of the current organization. A location is found only when both its id and
 * its organization match; otherwise the result is NotFound. When found, it is removed and saved in
 * one SaveChangesAsync call.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityLocations.Commands.DeleteEntityLocation;

public class DeleteEntityLocationCommandHandler : IRequestHandler<DeleteEntityLocationCommand, Result>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public DeleteEntityLocationCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result> Handle(DeleteEntityLocationCommand request, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // Adding the organization check to the lookup makes a location of another organization
        // look exactly like a missing one.
        var location = await _db.EntityLocations.FirstOrDefaultAsync(l => l.Id == request.Id && l.OrganizationId == orgId, cancellationToken);
        if (location == null)
            return Result.NotFound();
        _db.EntityLocations.Remove(location);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
