/*
 * Returns the active providers of the caller's organization as dropdown items sorted by provider
 * name, optionally narrowed to one entity. The organization id comes from the current-organization
 * provider, and the request holds only the optional entity id.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Lookups.Queries.GetProvidersLookup;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Lookups.Queries.GetEntityProvidersLookup;

/// <summary>
/// A null EntityId lists every active provider. A value keeps only providers whose Entities include
/// that id, and an unknown id gives an empty list.
/// </summary>
public record GetEntityProvidersLookupQuery(Guid? EntityId) : IRequest<List<EntityProviderLookupDto>>;

/// <summary>The caller's organization's active providers, of one entity when given.</summary>
public class GetEntityProvidersLookupQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetEntityProvidersLookupQuery, List<EntityProviderLookupDto>>
{
    public async Task<List<EntityProviderLookupDto>> Handle(GetEntityProvidersLookupQuery request, CancellationToken ct)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(ct);
        return await db.EntityProviders
            .Where(p => p.OrganizationId == orgId && p.IsActive && (request.EntityId == null || p.Entities.Any(e => e.Id == request.EntityId)))
            .OrderBy(p => p.ProviderName).Select(p => new EntityProviderLookupDto(p.Id, p.ProviderName, p.Npi, p.Credential)).ToListAsync(ct);
    }
}
