/*
 * Imports payers from a spreadsheet into one organization. Every row's name and enum columns are
 * checked, and all faults of a row are joined into one message. Valid rows are added and saved in
 * a single SaveChanges only when no row in the sheet had a fault; otherwise the result holds just
 * the messages and nothing is written.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Application.Settings;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Payers;

/// <summary>Payers sheet: every row is checked; rows are saved only when none is at fault.</summary>
public class PayersImporter(IApplicationDbContext db) : ISettingsImporter
{
    public SettingsImportType Type => SettingsImportType.Payers;

    public IReadOnlyList<string> Columns { get; } = ["Payer Name", "Aliases", "Entity Type", "Insurance Sub Category", "Status"];

    public async Task<BulkImportResult> ImportAsync(Guid organizationId, IReadOnlyList<ImportRow> rows, CancellationToken cancellationToken)
    {
        // These are the names already in the organization, compared case-insensitively. Add below
        // also inserts each sheet name, so a name repeated within the sheet fails on its later
        // row.
        var existing = (await db.Payers.Where(p => p.OrganizationId == organizationId).Select(p => p.PayerName).ToListAsync(cancellationToken))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var result = new BulkImportResult();
        var payers = new List<Payer>();
        foreach (var row in rows)
        {
            var name = row.Get("Payer Name");
            var errors = new List<string>();
            if (name.Length == 0) errors.Add("Payer Name is required");
            else if (!existing.Add(name)) errors.Add($"Payer '{name}' already exists");
            // Entity Type is required. TryEnum accepts a blank value with null, so the null check
            // turns that into an error; the category and status may be left blank.
            if (!QueryHelpers.TryEnum<PayerEntityType>(row.Get("Entity Type"), out var entityType) || entityType is null)
                errors.Add($"Entity Type must be one of {string.Join(", ", Enum.GetNames<PayerEntityType>())}");
            if (!QueryHelpers.TryEnum<PlanCategory>(row.Get("Insurance Sub Category"), out var category))
                errors.Add($"Insurance Sub Category must be one of {string.Join(", ", Enum.GetNames<PlanCategory>())}");
            if (!QueryHelpers.TryEnum<PayerStatus>(row.Get("Status"), out var status))
                errors.Add("Status must be Active or Inactive");
            if (errors.Count > 0)
            {
                result.Errors.Add($"Row {row.RowNumber}: {string.Join("; ", errors)}.");
                continue;
            }
            // A blank status defaults to Active, and a blank category stays null.
            payers.Add(new Payer
            {
                OrganizationId = organizationId, PayerName = name, Aliases = row.Get("Aliases"), EntityType = entityType!.Value,
                InsuranceSubCategory = category, Status = status ?? PayerStatus.Active
            });
        }
        // A single faulty row aborts the whole sheet.
        if (result.Errors.Count > 0)
            return result;
        db.Payers.AddRange(payers);
        await db.SaveChangesAsync(cancellationToken);
        return new BulkImportResult { Success = true, RowsImported = payers.Count };
    }
}
