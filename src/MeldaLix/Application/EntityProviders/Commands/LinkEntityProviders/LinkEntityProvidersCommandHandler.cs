/*
 * Adds links from one entity of the current organization to a set of that organization's providers
 * and returns how many new links were made.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Commands.LinkEntityProviders;

public class LinkEntityProvidersCommandHandler : IRequestHandler<LinkEntityProvidersCommand, Result<int>>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public LinkEntityProvidersCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result<int>> Handle(LinkEntityProvidersCommand request, CancellationToken cancellationToken)
    {
        // A null list counts as empty, and duplicates are dropped so the count check below
        // compares distinct ids. Example: [A, A, B] becomes [A, B].
        var ids = (request.EntityProviderIds ?? Array.Empty<Guid>()).Distinct().ToArray();
        if (ids.Length == 0)
            return Result<int>.Invalid(new[] { "Select at least one provider." }.ToValidationErrors());
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        var entity = await _db.Entities.Include(e => e.Providers)
            .FirstOrDefaultAsync(e => e.Id == request.EntityId && e.OrganizationId == orgId, cancellationToken);
        var providers = await _db.EntityProviders.Where(p => p.OrganizationId == orgId && ids.Contains(p.Id)).ToListAsync(cancellationToken);
        // Any id not found in the organization makes the counts differ, so one bad id fails the
        // whole request.
        if (entity == null || providers.Count != ids.Length)
            return Result<int>.NotFound();
        var inactive = providers.Where(p => !p.IsActive).Select(p => p.ProviderName).ToList();
        if (inactive.Count > 0)
            return Result<int>.Invalid(new[] { "Inactive provider(s) cannot be linked: " + string.Join(", ", inactive) }.ToValidationErrors());

        // Providers that are already linked are skipped. If B was already linked, only A is added
        // and the result is 1; the result is 0 when every provider was already linked.
        var added = providers.Where(p => entity.Providers.All(x => x.Id != p.Id)).ToList();
        entity.Providers.AddRange(added);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<int>.Success(added.Count);
    }
}
