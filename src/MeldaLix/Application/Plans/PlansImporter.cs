/*
 * Imports a sheet of plan rows for one organization, all or nothing. Payer names are loaded once
 * into a case-insensitive lookup. Each row is parsed into a CreatePlanCommand and checked with
 * PlanWriter.Validate, and its problems are gathered into one message. If any row fails, the
 * result carries only the errors and nothing is saved. Otherwise every plan is added and saved in
 * a single SaveChangesAsync.
 */
using System.Globalization;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Application.Plans.Commands.CreatePlan;
using MeldaLix.Application.Plans.Models;
using MeldaLix.Application.Settings;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Plans;

/// <summary>Plans sheet: the payer is named (optional); rows are saved only when none is at fault.</summary>
public class PlansImporter(IApplicationDbContext db) : ISettingsImporter
{
    public SettingsImportType Type => SettingsImportType.Plans;

    /// <summary>
    /// These are the only cells read. Plan fields without a column here are imported as null.
    /// </summary>
    public IReadOnlyList<string> Columns { get; } =
        ["Plan Name", "Payer Name", "State", "Aliases", "Plan ID Prefix", "Plan Category", "Plan Type", "Plan Product", "Plan Funding", "Typical Copay", "Typical Deductible", "Status"];

    public async Task<BulkImportResult> ImportAsync(Guid organizationId, IReadOnlyList<ImportRow> rows, CancellationToken cancellationToken)
    {
        // Names that differ only by case collapse to one key, and the first payer of the group
        // supplies the Id.
        var payers = (await db.Payers.Where(p => p.OrganizationId == organizationId).Select(p => new { p.Id, p.PayerName }).ToListAsync(cancellationToken))
            .GroupBy(p => p.PayerName, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => g.First().Id, StringComparer.OrdinalIgnoreCase);
        var result = new BulkImportResult();
        var plans = new List<Plan>();
        foreach (var row in rows)
        {
            var errors = new List<string>();
            Guid? payerId = null;
            var payerName = row.Get("Payer Name");
            // An empty cell leaves the plan without a payer. A name that is not in the lookup is a
            // row error rather than a silent unlink.
            if (payerName.Length > 0)
            {
                if (payers.TryGetValue(payerName, out var id)) payerId = id;
                else errors.Add($"Payer '{payerName}' not found");
            }
            if (!QueryHelpers.TryEnum<PlanCategory>(row.Get("Plan Category"), out var category))
                errors.Add($"Plan Category must be one of {string.Join(", ", Enum.GetNames<PlanCategory>())}");
            if (!QueryHelpers.TryEnum<PayerStatus>(row.Get("Status"), out var status))
                errors.Add("Status must be Active or Inactive");
            var copay = Amount(row, "Typical Copay", errors);
            var deductible = Amount(row, "Typical Deductible", errors);
            // OonBenefits, the percentages, OopMax, the NSA fields and the timely filing days are
            // not on the sheet, so they are passed as null. A null status becomes Active.
            var fields = new CreatePlanCommand(payerId, row.Get("Plan Name"), Text(row, "State"), Text(row, "Aliases"), Text(row, "Plan ID Prefix"),
                category, Text(row, "Plan Type"), Text(row, "Plan Product"), Text(row, "Plan Funding"), null, copay, null, null, deductible, null,
                null, null, null, null, null, organizationId, status ?? PayerStatus.Active);
            // Trailing periods are stripped so the joined message ends with one. For example: "Row
            // 4: Payer 'X' not found; Plan name is required."
            errors.AddRange(PlanWriter.Validate(fields).Select(e => e.ErrorMessage.TrimEnd('.')));
            if (errors.Count > 0)
            {
                result.Errors.Add($"Row {row.RowNumber}: {string.Join("; ", errors)}.");
                continue;
            }
            var plan = new Plan { OrganizationId = organizationId };
            PlanWriter.Apply(plan, fields);
            plans.Add(plan);
        }
        // One bad row blocks every row. The returned result keeps Success false and RowsImported
        // at its default.
        if (result.Errors.Count > 0)
            return result;
        db.Plans.AddRange(plans);
        await db.SaveChangesAsync(cancellationToken);
        return new BulkImportResult { Success = true, RowsImported = plans.Count };
    }

    /// <summary>
    /// An empty cell becomes null rather than an empty string.
    /// </summary>
    private static string? Text(ImportRow row, string column) => row.Get(column) is { Length: > 0 } v ? v : null;

    /// <summary>
    /// Leading dollar signs are removed, then the text is parsed with invariant culture.
    /// "$1,250.50" gives 1250.50, an empty cell gives null, and "abc" adds an error and gives null.
    /// A negative value parses here and is rejected later by Validate.
    /// </summary>
    private static decimal? Amount(ImportRow row, string column, List<string> errors)
    {
        var text = row.Get(column).TrimStart('$');
        if (text.Length == 0) return null;
        if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var value)) return value;
        errors.Add($"{column} must be a number");
        return null;
    }
}
