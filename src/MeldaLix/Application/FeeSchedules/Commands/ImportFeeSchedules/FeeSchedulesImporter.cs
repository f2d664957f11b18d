/*
 * Imports fee schedules from settings upload rows in two passes. Local helpers parse enums and
 * integer lists to turn each row into a CreateFeeScheduleCommand, which the same rules as single
 * creation then check, and schedule codes repeated in the file are flagged. A FeeSchedule is built
 * for every row, but the schedules are added and saved in one call only when no row had an error.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Entities;
using MeldaLix.Application.FeeSchedules.Commands.CreateFeeSchedule;
using MeldaLix.Application.Settings;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FeeSchedules.Commands.ImportFeeSchedules;

/// <summary>Imports whole schedules (no lines); Years and Quarters are lists separated by commas; all rows or none.</summary>
public class FeeSchedulesImporter(IApplicationDbContext db) : ISettingsImporter
{
    public SettingsImportType Type => SettingsImportType.FeeSchedules;

    public IReadOnlyList<string> Columns { get; } =
    [
        "Schedule Code", "Category", "State", "Geo Type", "Geo Code", "Geo Name", "Billing Type", "Years", "Quarters",
        "Calculation Model", "Adopt Fee Schedule Id", "Multiplier Pct", "Fallback Category", "Status", "Source", "Notes"
    ];

    public async Task<BulkImportResult> ImportAsync(Guid organizationId, IReadOnlyList<ImportRow> rows, CancellationToken ct)
    {
        var result = new BulkImportResult();
        var schedules = new List<FeeSchedule>();
        var codes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in rows)
        {
            var errors = new List<string>();
            // A blank cell quietly takes the fallback; an unrecognized value records an error and
            // still returns the fallback, so the command can be built.
            T Enum<T>(string column, T fallback) where T : struct, System.Enum
            {
                var cell = row.Get(column);
                if (cell.Length == 0) return fallback;
                if (EntityRules.TryEnum<T>(cell, out var v)) return v;
                errors.Add($"{column} '{cell}' is not valid");
                return fallback;
            }
            // Splits on commas or semicolons and drops blanks; a piece that is not an integer
            // becomes -1, so "1, x;3" gives [1, -1, 3].
            List<int> Ints(string column) => row.Get(column).Split([',', ';'], StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries)
                .Select(t => int.TryParse(t, out var i) ? i : -1).ToList();
            // The cell is trimmed and lowered first; a blank cell and the listed words map to
            // Active or Inactive without an error.
            var status = row.Get("Status").Trim().ToLowerInvariant() switch
            {
                "" or "active" or "true" or "yes" or "1" => FeeScheduleStatus.Active,
                "inactive" or "false" or "no" or "0" => FeeScheduleStatus.Inactive,
                var s => Enum(s, FeeScheduleStatus.Active)
            };
            // A blank cell leaves FallbackCategory null; a non-blank cell is parsed, and Physician
            // is used when the value is not valid.
            var fallback = row.Get("Fallback Category").Length > 0 ? Enum("Fallback Category", FeeScheduleCategory.Physician) : (FeeScheduleCategory?)null;
            var fields = new CreateFeeScheduleCommand(row.Get("Schedule Code"), Enum("Category", FeeScheduleCategory.Physician), row.Get("State"),
                Enum("Geo Type", FeeScheduleGeoType.National), row.Get("Geo Code"), row.Get("Geo Name"), Enum("Billing Type", BillingType.Professional),
                Ints("Years"), Ints("Quarters"), Enum("Calculation Model", CalculationModel.Fixed), row.Get("Adopt Fee Schedule Id"),
                FeeScheduleFiles.Number(row, "Multiplier Pct", errors) ?? 0, fallback, status,
                row.Get("Source") is { Length: > 0 } src ? src : null, row.Get("Notes") is { Length: > 0 } notes ? notes : null);
            // Category is checked here because Enum turns a blank cell into Physician without an
            // error.
            if (row.Get("Category").Length == 0) errors.Add("Category is required");
            errors.AddRange(await FeeScheduleRules.CheckAsync(db, organizationId, null, fields, ct));
            // Codes are trimmed and compared ignoring case, so "ABC" followed by " abc " flags the
            // second row.
            if (!codes.Add(fields.ScheduleCode.Trim())) errors.Add($"Schedule code '{fields.ScheduleCode.Trim()}' appears in an earlier row");
            result.Errors.AddRange(errors.Distinct().Select(e => $"Row {row.RowNumber}: {e}"));
            var schedule = new FeeSchedule { OrganizationId = organizationId };
            FeeScheduleRules.Apply(schedule, fields);
            schedules.Add(schedule);
        }
        if (result.Errors.Count > 0)
            return result;
        db.FeeSchedules.AddRange(schedules);
        await db.SaveChangesAsync(ct);
        result.Success = true;
        result.RowsImported = schedules.Count;
        return result;
    }
}
