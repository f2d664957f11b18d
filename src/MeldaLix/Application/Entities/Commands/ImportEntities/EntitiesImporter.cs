/*
 * Reads a sheet of entity rows into Entity objects and saves them in one batch, but only when no
 * row has produced an error. Each row is parsed cell by cell: Type must name a known EntityType, a
 * blank Status becomes Active, and Specialties are read one name at a time. The shared
 * EntityRules.Entity field checks run only on rows whose cells parsed cleanly. Errors from every
 * row are prefixed with the row number and gathered, so the caller sees all problems together
 * before anything reaches the database.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Settings;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Entities.Commands.ImportEntities;

/// <summary>Imports entities: every row valid or none saved. Specialties are names separated by commas or semicolons.</summary>
public class EntitiesImporter : ISettingsImporter
{
    private readonly IApplicationDbContext _db;

    public EntitiesImporter(IApplicationDbContext db) => _db = db;

    public SettingsImportType Type => SettingsImportType.Entities;

    /// <summary>
    /// ImportAsync reads cells with row.Get using these same header strings, so renaming a header
    /// here means changing the matching Get call as well.
    /// </summary>
    public IReadOnlyList<string> Columns { get; } = new[]
    {
        "Legal Name", "DBA", "Group NPI", "Tax ID", "Type", "Specialties", "State Licensed Facility Type",
        "Other Type Description", "Status", "Contact Name", "Contact Role", "Contact Email", "Contact Phone"
    };

    public async Task<BulkImportResult> ImportAsync(Guid organizationId, IReadOnlyList<ImportRow> rows, CancellationToken cancellationToken)
    {
        var result = new BulkImportResult();
        var entities = new List<Entity>();
        foreach (var row in rows)
        {
            var errors = new List<string>();
            if (!EntityRules.TryEnum<EntityType>(row.Get("Type"), out var type))
                errors.Add($"Type '{row.Get("Type")}' is not valid.");
            var status = EntityStatus.Active;
            // A blank Status cell keeps Active, because TryEnum rejects a blank cell and would
            // otherwise report it as invalid.
            if (row.Get("Status").Length > 0 && !EntityRules.TryEnum(row.Get("Status"), out status))
                errors.Add($"Status '{row.Get("Status")}' is not valid.");
            var specialties = new List<Specialty>();
            // The cell is split on both separators, with entries trimmed and empties dropped, so
            // "A; B,,C" yields A, B and C. Each unknown name adds its own error and does not stop
            // the remaining names from being read.
            foreach (var name in row.Get("Specialties").Split(new[] { ',', ';' }, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
            {
                if (EntityRules.TryEnum<Specialty>(name, out var specialty)) specialties.Add(specialty);
                else errors.Add($"Specialty '{name}' is not valid.");
            }
            // The entity is built even when the row has errors, so the rule check below can read
            // the normalized values. Duplicate specialties are collapsed here, and blank optional
            // cells become null.
            var entity = new Entity
            {
                OrganizationId = organizationId,
                LegalName = row.Get("Legal Name"),
                Dba = NullIfEmpty(row.Get("DBA")),
                GroupNpi = NullIfEmpty(row.Get("Group NPI")),
                TaxId = row.Get("Tax ID"),
                Type = type,
                Specialties = specialties.Distinct().ToList(),
                StateLicensedFacilityType = NullIfEmpty(row.Get("State Licensed Facility Type")),
                OtherTypeDescription = NullIfEmpty(row.Get("Other Type Description")),
                Status = status,
                ContactName = NullIfEmpty(row.Get("Contact Name")),
                ContactRole = NullIfEmpty(row.Get("Contact Role")),
                ContactEmail = NullIfEmpty(row.Get("Contact Email")),
                ContactPhone = NullIfEmpty(row.Get("Contact Phone")),
            };
            // The field rules run only when the cells parsed, so a row with a bad Type is not also
            // reported for the type-specific fields that depend on it.
            if (errors.Count == 0)
                errors.AddRange(EntityRules.Entity(entity.LegalName, entity.GroupNpi, entity.TaxId, entity.Type,
                    entity.StateLicensedFacilityType, entity.OtherTypeDescription, entity.ContactEmail));
            result.Errors.AddRange(errors.Select(e => $"Row {row.RowNumber}: {e}"));
            entities.Add(entity);
        }

        // An error in any row returns before anything is added to the context, and Success is
        // never set on this path.
        if (result.Errors.Count > 0)
            return result;
        _db.Entities.AddRange(entities);
        await _db.SaveChangesAsync(cancellationToken);
        result.Success = true;
        result.RowsImported = entities.Count;
        return result;
    }

    /// <summary>
    /// Only a zero-length string becomes null; text made only of whitespace is kept as it is.
    /// </summary>
    internal static string? NullIfEmpty(string value) => value.Length == 0 ? null : value;
}
