/*
 * Requests the downloadable template for one ZipGeoFsCategory, returned as raw file bytes.
 */
using Ardalis.Result;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingTemplate;

public record GetZipGeoMappingTemplateQuery(ZipGeoFsCategory FsCategory) : IRequest<ZipGeoMappingTemplateResponse>;
