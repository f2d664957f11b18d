/*
 * Returns one location of the current organization as a detail DTO, or NotFound. The query matches
 * both the id and the organization, so a location of another organization counts as missing. The
 * fields and the linked entity ids are projected in the database, and the first match is returned.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityLocations.Queries.GetEntityLocationDetail;

public class GetEntityLocationDetailQueryHandler : IRequestHandler<GetEntityLocationDetailQuery, Result<EntityLocationDetailDto>>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public GetEntityLocationDetailQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result<EntityLocationDetailDto>> Handle(GetEntityLocationDetailQuery request, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // Projecting inside Select loads only the needed columns and the linked entity ids,
        // without tracking any entities.
        var dto = await _db.EntityLocations.Where(l => l.Id == request.Id && l.OrganizationId == orgId)
            .Select(l => new EntityLocationDetailDto
            {
                Id = l.Id,
                EntityIds = l.Entities.Select(e => e.Id).ToList(),
                LocationName = l.LocationName,
                LocationType = l.LocationType,
                PosCode = l.PosCode,
                PhysicalAddress = l.PhysicalAddress,
                IsActive = l.IsActive,
                CreatedAt = l.CreatedAt,
                UpdatedAt = l.UpdatedAt,
            }).FirstOrDefaultAsync(cancellationToken);
        return dto == null ? Result<EntityLocationDetailDto>.NotFound() : Result<EntityLocationDetailDto>.Success(dto);
    }
}
