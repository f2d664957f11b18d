/*
 * Builds the option lists for the mapping screens without touching the database.
 */
using MediatR;
using MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappings;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingLookups;

public class GetZipGeoMappingLookupsQueryHandler : IRequestHandler<GetZipGeoMappingLookupsQuery, ZipGeoMappingLookupsDto>
{
    /// <summary>
    /// Search and sort options are the keys of the list handler's dictionaries, so a key added
    /// there appears here too.
    /// </summary>
    public Task<ZipGeoMappingLookupsDto> Handle(GetZipGeoMappingLookupsQuery request, CancellationToken ct) => Task.FromResult(new ZipGeoMappingLookupsDto
    {
        FsCategoryItems = ReferenceDataItemDto.FromEnum<ZipGeoFsCategory>(),
        SearchFieldItems = ReferenceDataItemDto.FromNames(GetZipGeoMappingsQueryHandler.SearchFields.Keys.ToArray()),
        SortFieldItems = ReferenceDataItemDto.FromNames(GetZipGeoMappingsQueryHandler.SortKeys.Keys.ToArray())
    });
}
