/*
 * One zip-geo mapping as returned by the list and by-id queries. CaseMixGroupCode, GeoCode,
 * Description and UpdatedAt may be null.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappings;

public record ZipGeoMappingDto(
    Guid Id,
    ZipGeoFsCategory FsCategory,
    string State,
    string Zip,
    int Year,
    string? CaseMixGroupCode,
    string? GeoCode,
    string? Description,
    bool IsActive,
    DateTime CreatedAt,
    DateTime? UpdatedAt);
