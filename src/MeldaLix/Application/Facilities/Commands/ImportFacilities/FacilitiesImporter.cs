/*
 * Turns spreadsheet rows into facilities and saves either all of them or none. Every row runs all
 * its checks (active flag, entity and field rules), so a row lists each of its problems, prefixed
 * with its row number. Any error returns the result unsaved. There is no duplicate check between
 * rows or against stored facilities.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Entities;
using MeldaLix.Application.Settings;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.Facilities.Commands.ImportFacilities;

/// <summary>Imports facilities, each of the entity named by legal name; every row valid or none saved.</summary>
public class FacilitiesImporter : ISettingsImporter
{
    private readonly IApplicationDbContext _db;

    public FacilitiesImporter(IApplicationDbContext db) => _db = db;

    public SettingsImportType Type => SettingsImportType.Facilities;

    public IReadOnlyList<string> Columns { get; } = new[] { "Name", "Facility Type", "Address Line 1", "Address Line 2", "Zip Code", "Entity", "POS Code", "Active" };

    public async Task<BulkImportResult> ImportAsync(Guid organizationId, IReadOnlyList<ImportRow> rows, CancellationToken cancellationToken)
    {
        var result = new BulkImportResult();
        var entitiesByName = await EntityNames.LoadAsync(_db, organizationId, cancellationToken);
        var facilities = new List<Facility>();
        foreach (var row in rows)
        {
            var errors = new List<string>();
            var active = EntityRules.ParseActive(row.Get("Active"));
            if (active == null)
                errors.Add($"Active '{row.Get("Active")}' must be Yes or No.");
            // An empty Entity cell skips name resolution and is reported as required. Otherwise
            // the first entity Resolve returns is used, and any messages Resolve produces are
            // added to errors.
            var entity = row.Get("Entity").Length == 0 ? null : EntityNames.Resolve(entitiesByName, row.Get("Entity"), errors).FirstOrDefault();
            if (row.Get("Entity").Length == 0)
                errors.Add("Entity is required.");
            var facility = new Facility
            {
                OrganizationId = organizationId,
                Name = row.Get("Name"),
                FacilityType = row.Get("Facility Type"),
                AddressLine1 = row.Get("Address Line 1"),
                AddressLine2 = row.Get("Address Line 2"),
                ZipCode = row.Get("Zip Code"),
                Entity = entity,
                PosCode = row.Get("POS Code"),
                IsActive = active ?? true,
            };
            // Unlike in the provider importer, field rules run even when earlier checks failed.
            errors.AddRange(EntityRules.Facility(facility.Name, facility.FacilityType, facility.AddressLine1, facility.ZipCode, facility.PosCode));
            result.Errors.AddRange(errors.Select(e => $"Row {row.RowNumber}: {e}"));
            // Invalid facilities are collected too but never saved, since any error returns before
            // AddRange.
            facilities.Add(facility);
        }

        if (result.Errors.Count > 0)
            return result;
        _db.Facilities.AddRange(facilities);
        await _db.SaveChangesAsync(cancellationToken);
        result.Success = true;
        result.RowsImported = facilities.Count;
        return result;
    }
}
