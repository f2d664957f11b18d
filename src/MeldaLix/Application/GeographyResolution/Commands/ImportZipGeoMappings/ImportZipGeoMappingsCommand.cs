/*
 * Reads an uploaded sheet into ZIP-geo mappings for one category. Each row is checked for its
 * fields, its Active value and duplicates within the file, and every error is collected with its
 * row number. Mappings are created or updated only when no row fails, with one SaveChangesAsync at
 * the end.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Entities;
using MeldaLix.Application.FeeSchedules;
using MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingTemplate;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.GeographyResolution.Commands.ImportZipGeoMappings;

/// <summary>Imports a category's sheet (its template's columns); a row for an existing ZIP and year updates that mapping; all rows or none.</summary>
public record ImportZipGeoMappingsCommand(ZipGeoFsCategory FsCategory, Stream File, string FileName) : IRequest<ZipGeoMappingImportResult>;

/// <summary>
/// Success stays false and RowsImported stays zero whenever errors are returned.
/// </summary>
public class ZipGeoMappingImportResult
{
    public bool Success { get; set; }
    public List<string>? Errors { get; set; } = new();
    public int RowsImported { get; set; }
}

public class ImportZipGeoMappingsCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<ImportZipGeoMappingsCommand, ZipGeoMappingImportResult>
{
    public async Task<ZipGeoMappingImportResult> Handle(ImportZipGeoMappingsCommand request, CancellationToken ct)
    {
        var orgId = await currentOrg.RequireOrganizationAsync(ct);
        var geoColumn = GetZipGeoMappingTemplateQueryHandler.GeoColumn(request.FsCategory);
        // The geo column's header depends on the category, so the required columns differ per
        // category. A file-level error returns at once as the only error.
        var (rows, error) = FeeScheduleFiles.ReadChecked(request.File, request.FileName, ["State", "Zip", "Year", geoColumn]);
        if (error != null)
            return new ZipGeoMappingImportResult { Errors = [error] };

        var result = new ZipGeoMappingImportResult();
        // Loaded with tracking so the changes Apply makes are saved. Keys match the parsed keys
        // because Apply stores the normalized ZIP.
        var existing = await db.ZipGeoMappings.Where(m => m.OrganizationId == orgId && m.FsCategory == request.FsCategory)
            .ToDictionaryAsync(m => (m.Zip, m.Year), ct);
        var parsed = new Dictionary<(string, int), ZipGeoMappingFields>();
        foreach (var row in rows)
        {
            var active = EntityRules.ParseActive(row.Get("Active"));
            var zip = row.Get("Zip");
            // Only digit-only ZIPs of one to four characters are padded, so 501 becomes 00501;
            // other lengths are left for Check to reject.
            if (zip.Length is > 0 and < 5 && zip.All(char.IsDigit)) zip = zip.PadLeft(5, '0'); // a sheet drops leading zeros
            // A Year that does not parse becomes 0, which Check then reports as out of range.
            var f = new ZipGeoMappingFields(request.FsCategory, row.Get("State"), zip,
                int.TryParse(row.Get("Year"), out var y) ? y : 0, row.Get("Case Mix Group Code"), row.Get(geoColumn), row.Get("Description"), active ?? true);
            var errors = ZipGeoMappingRules.Check(f);
            // A null from ParseActive is an error; the active ?? true above only lets the record
            // be built.
            if (active == null) errors.Add("Active must be Yes or No");
            // The first row with a given ZIP and year is kept; later ones are reported.
            if (!parsed.TryAdd((FeeScheduleRules.Norm(f.Zip), f.Year), f)) errors.Add("The same ZIP and year appear in an earlier row");
            result.Errors!.AddRange(errors.Select(e => $"Row {row.RowNumber}: {e}"));
        }
        if (result.Errors!.Count > 0)
            return result;

        // Each key either updates the existing mapping or adds a new one.
        foreach (var (key, f) in parsed)
        {
            if (!existing.TryGetValue(key, out var mapping))
                db.ZipGeoMappings.Add(mapping = new ZipGeoMapping { OrganizationId = orgId });
            ZipGeoMappingRules.Apply(mapping, f);
        }
        await db.SaveChangesAsync(ct);
        result.Success = true;
        // Counts distinct keys, which equals the row count since any duplicate would have stopped
        // the import.
        result.RowsImported = parsed.Count;
        return result;
    }
}
