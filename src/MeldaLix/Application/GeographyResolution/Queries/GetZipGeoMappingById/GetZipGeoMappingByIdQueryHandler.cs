/*
 * Returns one mapping of the current organization as a DTO, or throws NotFoundException through
 * GetAsync.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappings;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingById;

public class GetZipGeoMappingByIdQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetZipGeoMappingByIdQuery, ZipGeoMappingDto>
{
    /// <summary>
    /// Compiled once from the same Projection the list query translates, so both return the same
    /// DTO shape.
    /// </summary>
    private static readonly Func<Domain.Entities.ZipGeoMapping, ZipGeoMappingDto> ToDto = ZipGeoMappingRules.Projection.Compile();

    public async Task<ZipGeoMappingDto> Handle(GetZipGeoMappingByIdQuery request, CancellationToken ct) =>
        ToDto(await ZipGeoMappingRules.GetAsync(db, currentOrg, request.Id, ct));
}
