/*
 * Reads an uploaded line sheet for one schedule in two passes. The first pass checks every row,
 * collects messages prefixed with the row number, and rejects keys repeated in the file; the
 * second runs only when there are no errors, updates matching stored lines or adds new ones, and
 * commits them with a single SaveChangesAsync.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLinesTemplate;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules.Commands.ImportFeeScheduleLines;

/// <summary>Adds the rows of a line sheet (either template) to a schedule, replacing lines with the same code, modifier and ZIP; all rows or none.</summary>
public record ImportFeeScheduleLinesCommand(Guid FeeScheduleId, Stream File, string FileName) : IRequest<FeeScheduleLineImportResult>;

public class FeeScheduleLineImportResult
{
    public bool Success { get; set; }
    /// <summary>
    /// Starts as an empty list; the unreadable-file path replaces it with a list holding one
    /// message.
    /// </summary>
    public List<string>? Errors { get; set; } = new();
    public int RowsImported { get; set; }
}

public class ImportFeeScheduleLinesCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<ImportFeeScheduleLinesCommand, FeeScheduleLineImportResult>
{
    public async Task<FeeScheduleLineImportResult> Handle(ImportFeeScheduleLinesCommand request, CancellationToken ct)
    {
        var schedule = await FeeScheduleRules.GetAsync(db, await currentOrg.RequireOrganizationAsync(ct), request.FeeScheduleId, ct);
        var result = new FeeScheduleLineImportResult();
        var (rows, error) = FeeScheduleFiles.ReadChecked(request.File, request.FileName, ["CPT/HCPCS", "Fee Amount"]);
        if (error != null)
            return new FeeScheduleLineImportResult { Errors = [error] };

        // Stored lines are loaded once here and matched in memory during the second pass.
        var existing = await db.FeeScheduleLines.Where(l => l.FeeScheduleId == schedule.Id).ToListAsync(ct);
        var seen = new HashSet<string>();
        // The code reads indexes 0 through 7 of the parsed fees below, so this list needs at least
        // eight entries, in that order.
        var percentiles = GetFeeScheduleLinesTemplateQueryHandler.Percentiles;
        var parsed = new List<FeeScheduleLineFields>();
        foreach (var row in rows)
        {
            var errors = new List<string>();
            var percentileFees = percentiles.Select(c => FeeScheduleFiles.Number(row, c, errors)).ToArray();
            var fee = FeeScheduleFiles.Number(row, "Fee Amount", errors);
            // Required is reported only when no earlier error exists, so a row with an unparsable
            // percentile and an empty fee shows only the percentile message.
            if (fee == null && errors.Count == 0) errors.Add("Fee Amount is required");
            PctcIndicator? pctc = null;
            if (row.Get("PCTC Indicator") is { Length: > 0 } p)
                if (int.TryParse(p, out var i) && Enum.IsDefined((PctcIndicator)i)) pctc = (PctcIndicator)i;
                else errors.Add("PCTC Indicator must be 0-9");
            // fee ?? 0 lets an invalid row still build its record; that record is never saved,
            // because any error returns before the second pass.
            var f = new FeeScheduleLineFields(row.Get("Zip"), row.Get("CPT/HCPCS"), row.Get("Modifier"), fee ?? 0, FeeScheduleFiles.Number(row, "RV", errors),
                pctc, percentileFees[0], percentileFees[1], percentileFees[2], percentileFees[3], percentileFees[4], percentileFees[5], percentileFees[6], percentileFees[7]);
            errors.AddRange(FeeScheduleLineRules.Check(f));
            var key = $"{FeeScheduleRules.Norm(f.CptHcpcs)}|{FeeScheduleRules.Norm(f.Modifier)}|{FeeScheduleRules.Norm(f.Zip)}";
            if (!seen.Add(key)) errors.Add("The same CPT/HCPCS, modifier and ZIP appear in an earlier row");
            result.Errors!.AddRange(errors.Distinct().Select(e => $"Row {row.RowNumber}: {e}"));
            parsed.Add(f);
        }
        if (result.Errors!.Count > 0)
            return result;

        foreach (var f in parsed)
        {
            var (cpt, modifier, zip) = (FeeScheduleRules.Norm(f.CptHcpcs), FeeScheduleRules.Norm(f.Modifier), FeeScheduleRules.Norm(f.Zip));
            var line = existing.FirstOrDefault(l => l.CptHcpcs == cpt && l.Modifier == modifier && l.Zip == zip);
            if (line == null)
                db.FeeScheduleLines.Add(line = new FeeScheduleLine { FeeScheduleId = schedule.Id });
            FeeScheduleLineRules.Apply(line, f);
        }
        await db.SaveChangesAsync(ct);
        result.Success = true;
        // Updated and added lines are counted together.
        result.RowsImported = parsed.Count;
        return result;
    }
}
