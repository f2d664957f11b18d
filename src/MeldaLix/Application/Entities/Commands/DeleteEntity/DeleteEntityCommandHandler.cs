/*
 * Removes one entity after two checks. It must belong to the caller's organization, and no
 * facility may reference it.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Entities.Commands.DeleteEntity;

/// <summary>Deletes an entity of the caller's organization; its location and provider links go with it, its facilities block it.</summary>
public class DeleteEntityCommandHandler : IRequestHandler<DeleteEntityCommand, Result>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public DeleteEntityCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result> Handle(DeleteEntityCommand request, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // An entity of another organization gives the same NotFound as a missing one.
        var entity = await _db.Entities.FirstOrDefaultAsync(e => e.Id == request.Id && e.OrganizationId == orgId, cancellationToken);
        if (entity == null)
            return Result.NotFound();
        // Any facility that references the entity stops the delete with a Conflict result, and
        // nothing is removed.
        if (await _db.Facilities.AnyAsync(f => f.EntityId == entity.Id, cancellationToken))
            return Result.Conflict("Entity cannot be deleted because it has facilities.");

        _db.Entities.Remove(entity);
        // The removal is written only by this save, after both checks have passed.
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
