/*
 * Reads one entity by Id, limited to the organization that ICurrentOrganizationIdProvider reports,
 * and returns it as an EntityDetailDto or as not found. Because the organization comes from the
 * current context and not from the request, an Id that belongs to another organization gives the
 * same not-found result as an Id that does not exist.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Entities.Queries.GetEntityDetail;

public class GetEntityDetailQueryHandler : IRequestHandler<GetEntityDetailQuery, Result<EntityDetailDto>>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public GetEntityDetailQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result<EntityDetailDto>> Handle(GetEntityDetailQuery request, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // The projection is part of the query, so the ID lists for linked locations and providers
        // are read without loading full Location or Provider rows.
        var dto = await _db.Entities.Where(e => e.Id == request.Id && e.OrganizationId == orgId)
            .Select(e => new EntityDetailDto
            {
                Id = e.Id,
                OrganizationId = e.OrganizationId,
                LegalName = e.LegalName,
                Dba = e.Dba,
                GroupNpi = e.GroupNpi,
                TaxId = e.TaxId,
                Type = e.Type,
                Specialties = e.Specialties,
                StateLicensedFacilityType = e.StateLicensedFacilityType,
                OtherTypeDescription = e.OtherTypeDescription,
                Status = e.Status,
                ContactName = e.ContactName,
                ContactRole = e.ContactRole,
                ContactEmail = e.ContactEmail,
                ContactPhone = e.ContactPhone,
                LocationIds = e.Locations.Select(l => l.Id).ToList(),
                ProviderIds = e.Providers.Select(p => p.Id).ToList(),
                CreatedAt = e.CreatedAt,
                UpdatedAt = e.UpdatedAt,
            }).FirstOrDefaultAsync(cancellationToken);
        return dto == null ? Result<EntityDetailDto>.NotFound() : Result<EntityDetailDto>.Success(dto);
    }
}
