/*
 * Raw bytes, file name and MIME type that the controller passes to File.
 */
namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingTemplate;

public record ZipGeoMappingTemplateResponse(byte[] Content, string FileName, string ContentType);
