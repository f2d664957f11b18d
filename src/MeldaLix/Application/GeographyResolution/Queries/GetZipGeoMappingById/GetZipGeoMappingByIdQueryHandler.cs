using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappings;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingById;

public class GetZipGeoMappingByIdQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetZipGeoMappingByIdQuery, ZipGeoMappingDto>
{
    public async Task<ZipGeoMappingDto> Handle(GetZipGeoMappingByIdQuery request, CancellationToken ct) =>
        ZipGeoMappingRules.Projection.Compile()(await ZipGeoMappingRules.GetAsync(db, currentOrg, request.Id, ct));
}
