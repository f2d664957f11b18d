/*
 * Lists the entities of the organization named in the query, sorted by legal name, with the
 * organization id taken from the query as given.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Lookups.Queries.GetEntitiesLookup;

public record EntityLookupDto(Guid Id, string LegalName, string? Dba, EntityType Type);

public record GetEntitiesLookupQuery(Guid? OrganizationId) : IRequest<List<EntityLookupDto>>;

public class GetEntitiesLookupQueryHandler(IApplicationDbContext db) : IRequestHandler<GetEntitiesLookupQuery, List<EntityLookupDto>>
{
    /// <summary>
    /// Only the four lookup columns are projected, so the whole entity is not loaded.
    /// </summary>
    public Task<List<EntityLookupDto>> Handle(GetEntitiesLookupQuery request, CancellationToken ct) =>
        db.Entities.Where(e => e.OrganizationId == request.OrganizationId).OrderBy(e => e.LegalName)
            .Select(e => new EntityLookupDto(e.Id, e.LegalName, e.Dba, e.Type)).ToListAsync(ct);
}
