/*
 * Produces an empty xlsx template whose headers follow the requested category.
 */
using MediatR;
using MeldaLix.Application.FeeSchedules;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingTemplate;

/// <summary>One sheet per category: the geo column is the CBSA (Inpatient, Outpatient) or the locality (Clinical); Inpatient adds the case-mix group.</summary>
public class GetZipGeoMappingTemplateQueryHandler : IRequestHandler<GetZipGeoMappingTemplateQuery, ZipGeoMappingTemplateResponse>
{
    /// <summary>
    /// Shared with the import, which requires this same header.
    /// </summary>
    public static string GeoColumn(ZipGeoFsCategory c) => c == ZipGeoFsCategory.Clinical ? "Locality Code" : "CBSA Code";

    /// <summary>
    /// Inpatient gets seven columns, with Case Mix Group Code after the geo column; Outpatient and
    /// Clinical get six. The import reads Case Mix Group Code, Description and Active by name but
    /// requires only the first four columns.
    /// </summary>
    public static string[] Columns(ZipGeoFsCategory c) => c == ZipGeoFsCategory.Inpatient
        ? ["State", "Zip", "Year", GeoColumn(c), "Case Mix Group Code", "Description", "Active"]
        : ["State", "Zip", "Year", GeoColumn(c), "Description", "Active"];

    public Task<ZipGeoMappingTemplateResponse> Handle(GetZipGeoMappingTemplateQuery request, CancellationToken ct)
    {
        var file = FeeScheduleFiles.Xlsx($"ZipGeoMappings_{request.FsCategory}_Template.xlsx", Columns(request.FsCategory));
        return Task.FromResult(new ZipGeoMappingTemplateResponse(file.Content, file.FileName, file.ContentType));
    }
}
