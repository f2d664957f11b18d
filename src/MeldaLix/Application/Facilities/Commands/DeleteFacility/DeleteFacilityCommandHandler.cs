/*
 * Deletes one facility of the current organization. Matching on both id and organization means an
 * id from another organization returns NotFound, like an unknown id. The removal is written by the
 * single SaveChangesAsync call.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Facilities.Commands.DeleteFacility;

public class DeleteFacilityCommandHandler : IRequestHandler<DeleteFacilityCommand, Result>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public DeleteFacilityCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result> Handle(DeleteFacilityCommand request, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        var facility = await _db.Facilities.FirstOrDefaultAsync(f => f.Id == request.Id && f.OrganizationId == orgId, cancellationToken);
        if (facility == null)
            return Result.NotFound();
        _db.Facilities.Remove(facility);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
