/*
 * Removes one entity-provider link in the current organization. The include is filtered to the
 * requested provider, so the loaded collection holds that provider only if it is linked. Clear
 * then drops just that link and leaves the entity's other providers linked.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Commands.UnlinkEntityProvider;

public class UnlinkEntityProviderCommandHandler : IRequestHandler<UnlinkEntityProviderCommand, Result>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public UnlinkEntityProviderCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result> Handle(UnlinkEntityProviderCommand request, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        var entity = await _db.Entities.Include(e => e.Providers.Where(p => p.Id == request.ProviderId))
            .FirstOrDefaultAsync(e => e.Id == request.EntityId && e.OrganizationId == orgId, cancellationToken);
        // A missing entity and a provider that is not linked both give the same NotFound.
        if (entity == null || entity.Providers.Count == 0)
            return Result.NotFound();
        entity.Providers.Clear();
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
