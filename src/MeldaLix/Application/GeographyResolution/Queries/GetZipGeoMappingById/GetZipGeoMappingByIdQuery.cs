/*
 * Asks for one mapping by Guid and is answered with the list query's ZipGeoMappingDto.
 */
using Ardalis.Result;
using MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappings;
using MediatR;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingById;

public record GetZipGeoMappingByIdQuery(Guid Id) : IRequest<ZipGeoMappingDto>;
