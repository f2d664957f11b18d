/*
 * Parameterless request for the category, search-field and sort-field option lists.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingLookups;

public record GetZipGeoMappingLookupsQuery : IRequest<ZipGeoMappingLookupsDto>;
