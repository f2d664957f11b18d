/*
 * Returns role id-name pairs sorted by name for a picker, matched against the organization id
 * taken from the request.
 */
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Lookups.Queries.GetRolesLookup;

public record LookupDto(Guid Id, string Name);

public record GetRolesLookupQuery(Guid? OrganizationId) : IRequest<List<LookupDto>>;

/// <summary>The organization's roles and the shared ones (no organization).</summary>
public class GetRolesLookupQueryHandler(IApplicationDbContext db) : IRequestHandler<GetRolesLookupQuery, List<LookupDto>>
{
    /// <summary>
    /// With a null OrganizationId both tests look for a null organization, so only the shared roles
    /// come back.
    /// </summary>
    public Task<List<LookupDto>> Handle(GetRolesLookupQuery request, CancellationToken ct) =>
        db.Roles.Where(r => r.OrganizationId == null || r.OrganizationId == request.OrganizationId)
            .OrderBy(r => r.Name).Select(r => new LookupDto(r.Id, r.Name)).ToListAsync(ct);
}
