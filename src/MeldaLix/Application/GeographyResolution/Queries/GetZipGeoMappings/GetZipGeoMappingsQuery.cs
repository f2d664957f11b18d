/*
 * Carries the filters, search, sort and paging for the zip-geo mapping list, answered with a
 * paginated page of DTOs.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappings;

/// <summary>
/// Every parameter is optional. PageNumber 1 and PageSize 10 match the controller's fallbacks.
/// </summary>
public record GetZipGeoMappingsQuery(
    ZipGeoFsCategory? FsCategory = null,
    string? State = null,
    string? Zip = null,
    int? Year = null,
    bool? Active = null,
    string? Search = null,
    string? SearchField = null,
    string? SearchFields = null,
    string? SortBy = null,
    string? SortOrder = null,
    string? FilterMappingName = null,
    string? FilterStateZip = null,
    string? FilterGeo = null,
    int PageNumber = 1,
    int PageSize = 10) : IRequest<PaginatedList<ZipGeoMappingDto>>;
