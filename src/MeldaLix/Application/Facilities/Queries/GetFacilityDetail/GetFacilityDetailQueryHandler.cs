/*
 * Loads one facility's detail for the current organization and returns NotFound when no row
 * matches.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Facilities.Queries.GetFacilityDetail;

public class GetFacilityDetailQueryHandler : IRequestHandler<GetFacilityDetailQuery, Result<FacilityDetailDto>>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public GetFacilityDetailQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result<FacilityDetailDto>> Handle(GetFacilityDetailQuery request, CancellationToken cancellationToken)
    {
        // The organization comes from the current-organization provider, not from the request, so
        // a caller only reaches its own facilities.
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // Id and organization are matched in one query, so a facility of another organization
        // gives the same NotFound as an unknown Id and the two cases cannot be told apart.
        var dto = await _db.Facilities.Where(f => f.Id == request.Id && f.OrganizationId == orgId)
            .Select(f => new FacilityDetailDto
            {
                Id = f.Id,
                OrganizationId = f.OrganizationId,
                Name = f.Name,
                FacilityType = f.FacilityType,
                AddressLine1 = f.AddressLine1,
                AddressLine2 = f.AddressLine2,
                ZipCode = f.ZipCode,
                EntityId = f.EntityId,
                EntityName = f.Entity!.LegalName,
                PosCode = f.PosCode,
                IsActive = f.IsActive,
                CreatedAt = f.CreatedAt,
                UpdatedAt = f.UpdatedAt,
            }).FirstOrDefaultAsync(cancellationToken);
        // FirstOrDefaultAsync yields null when nothing matched, and that null becomes NotFound.
        return dto == null ? Result<FacilityDetailDto>.NotFound() : Result<FacilityDetailDto>.Success(dto);
    }
}
