/*
 * Reads one provider's detail for the current organization. The Select projects straight into the
 * DTO inside the query, so linked entity ids are read without loading the entities. A provider
 * outside the organization, or an unknown id, yields no row and NotFound.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Queries.GetEntityProviderDetail;

public class GetEntityProviderDetailQueryHandler : IRequestHandler<GetEntityProviderDetailQuery, Result<EntityProviderDetailDto>>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public GetEntityProviderDetailQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result<EntityProviderDetailDto>> Handle(GetEntityProviderDetailQuery request, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // Linked entity ids come from the provider's links, in whatever order the database returns
        // them.
        var dto = await _db.EntityProviders.Where(p => p.Id == request.Id && p.OrganizationId == orgId)
            .Select(p => new EntityProviderDetailDto
            {
                Id = p.Id,
                EntityIds = p.Entities.Select(e => e.Id).ToList(),
                ProviderName = p.ProviderName,
                Npi = p.Npi,
                Ssn = p.Ssn,
                Credential = p.Credential,
                PrimarySpecialty = p.PrimarySpecialty,
                IsActive = p.IsActive,
                CreatedAt = p.CreatedAt,
                UpdatedAt = p.UpdatedAt,
            }).FirstOrDefaultAsync(cancellationToken);
        return dto == null ? Result<EntityProviderDetailDto>.NotFound() : Result<EntityProviderDetailDto>.Success(dto);
    }
}
