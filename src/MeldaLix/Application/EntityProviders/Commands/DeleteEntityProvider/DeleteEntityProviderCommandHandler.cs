/*
 * Deletes one provider of the current organization. The lookup matches on both id and
 * organization, so an id from another organization returns NotFound just as an unknown id does.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Commands.DeleteEntityProvider;

public class DeleteEntityProviderCommandHandler : IRequestHandler<DeleteEntityProviderCommand, Result>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public DeleteEntityProviderCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result> Handle(DeleteEntityProviderCommand request, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        var provider = await _db.EntityProviders.FirstOrDefaultAsync(p => p.Id == request.Id && p.OrganizationId == orgId, cancellationToken);
        if (provider == null)
            return Result.NotFound();
        // Remove only marks the tracked row for deletion; nothing reaches the database until
        // SaveChangesAsync.
        _db.EntityProviders.Remove(provider);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
