namespace MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingLookups;

public record ZipGeoMappingLookupsDto
{
    /// <summary>FS categories (ZipGeoFsCategory): From-Id = CategoryCode (Inpatient, Outpatient, Clinical), To-Name = DisplayName.</summary>
    public List<ReferenceDataItemDto> FsCategoryItems { get; init; } = [];
    /// <summary>Search fields: From-Id = field code, To-Name = DisplayName.</summary>
    public List<ReferenceDataItemDto> SearchFieldItems { get; init; } = [];
    /// <summary>Sort columns: From-Id = field code, To-Name = DisplayName.</summary>
    public List<ReferenceDataItemDto> SortFieldItems { get; init; } = [];
}
