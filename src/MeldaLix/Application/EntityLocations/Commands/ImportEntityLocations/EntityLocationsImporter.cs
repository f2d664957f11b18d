/*
 * Turns parsed import rows into locations for one organization, saving all of them or none. Legal
 * names of the organization's entities are loaded once, then each row is parsed. Its type and
 * Active flag are read, its entities are resolved by name into the row's error list, and the field
 * rules run only when parsing found no errors. Each error is prefixed with its row number. If any
 * row has an error, the method returns without saving; otherwise every location is added and saved
 * in a single SaveChangesAsync.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Entities;
using MeldaLix.Application.Settings;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityLocations.Commands.ImportEntityLocations;

/// <summary>Imports locations, each linked to the entities named (legal names, ';'-separated); every row valid or none saved.</summary>
public class EntityLocationsImporter : ISettingsImporter
{
    private readonly IApplicationDbContext _db;

    public EntityLocationsImporter(IApplicationDbContext db) => _db = db;

    public SettingsImportType Type => SettingsImportType.LocationImport;

    /// <summary>
    /// These header texts must match the keys passed to row.Get below.
    /// </summary>
    public IReadOnlyList<string> Columns { get; } = new[] { "Location Name", "Location Type", "POS Code", "Physical Address", "Entities", "Active" };

    public async Task<BulkImportResult> ImportAsync(Guid organizationId, IReadOnlyList<ImportRow> rows, CancellationToken cancellationToken)
    {
        var result = new BulkImportResult();
        // The names are loaded once before the loop so that each row resolves against the same
        // lookup without another query.
        var entitiesByName = await EntityNames.LoadAsync(_db, organizationId, cancellationToken);
        var locations = new List<EntityLocation>();
        foreach (var row in rows)
        {
            var errors = new List<string>();
            // When parsing fails, type keeps the default LocationType value; that value is never
            // saved, because the recorded error stops the import.
            if (!EntityRules.TryEnum<LocationType>(row.Get("Location Type"), out var type))
                errors.Add($"Location type '{row.Get("Location Type")}' is not valid.");
            var active = EntityRules.ParseActive(row.Get("Active"));
            if (active == null)
                errors.Add($"Active '{row.Get("Active")}' must be Yes or No.");
            var location = new EntityLocation
            {
                OrganizationId = organizationId,
                LocationName = row.Get("Location Name"),
                LocationType = type,
                PosCode = row.Get("POS Code"),
                PhysicalAddress = row.Get("Physical Address"),
                IsActive = active ?? true,
                Entities = EntityNames.Resolve(entitiesByName, row.Get("Entities"), errors),
            };
            // Field rules are skipped when parsing already failed, so a row with a bad type is not
            // also reported for rules checked against the default type.
            if (errors.Count == 0)
                errors.AddRange(EntityRules.Location(location.LocationName, location.LocationType, location.PosCode));
            result.Errors.AddRange(errors.Select(e => $"Row {row.RowNumber}: {e}"));
            // Rows with errors are still collected; they are discarded because the error check
            // below returns before anything is saved.
            locations.Add(location);
        }

        if (result.Errors.Count > 0)
            return result;
        _db.EntityLocations.AddRange(locations);
        await _db.SaveChangesAsync(cancellationToken);
        result.Success = true;
        result.RowsImported = locations.Count;
        return result;
    }
}
