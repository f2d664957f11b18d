/*
 * Holds the fields a fee schedule line is written from and the rules that check, normalize and
 * store them. Check gathers field errors. SaveAsync runs Check, looks for a duplicate of the same
 * code, modifier and ZIP in the same schedule, throws one validation error with every message, and
 * only then copies the values through Apply and saves. GetAsync loads a line only when its
 * schedule belongs to the given organization. Code, modifier and ZIP go through
 * FeeScheduleRules.Norm both when checked and when stored, so "*" and blank mean the same thing.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules;

/// <summary>The fields a fee schedule line is written from (create, update, import).</summary>
public interface IFeeScheduleLineFields
{
    string Zip { get; }
    string CptHcpcs { get; }
    string Modifier { get; }
    decimal FeeAmount { get; }
    decimal? Rv { get; }
    PctcIndicator? PctcIndicator { get; }
    decimal? Fee50th { get; }
    decimal? Fee60th { get; }
    decimal? Fee70th { get; }
    decimal? Fee75th { get; }
    decimal? Fee80th { get; }
    decimal? Fee85th { get; }
    decimal? Fee90th { get; }
    decimal? Fee95th { get; }
}

/// <summary>
/// Plain carrier of the line fields, used where a request or an import row supplies them.
/// </summary>
public record FeeScheduleLineFields(string Zip, string CptHcpcs, string Modifier, decimal FeeAmount, decimal? Rv, PctcIndicator? PctcIndicator,
    decimal? Fee50th, decimal? Fee60th, decimal? Fee70th, decimal? Fee75th, decimal? Fee80th, decimal? Fee85th, decimal? Fee90th, decimal? Fee95th)
    : IFeeScheduleLineFields;

public static class FeeScheduleLineRules
{
    /// <summary>Field errors of a line: a code is required, a ZIP is digits ("*" or empty = all), amounts are not negative.</summary>
    public static List<string> Check(IFeeScheduleLineFields f)
    {
        var errors = new List<string>();
        // The code is normalized first, so a value of only spaces or only "*" counts as missing.
        if (FeeScheduleRules.Norm(f.CptHcpcs).Length == 0) errors.Add("CPT/HCPCS is required");
        var zip = FeeScheduleRules.Norm(f.Zip);
        // A "*" becomes empty after Norm, and an empty ZIP passes because All is true on no
        // characters; a ZIP+4 such as "12345-6789" is exactly 10 characters and passes.
        if (zip.Length > 10 || !zip.All(c => char.IsDigit(c) || c == '-')) errors.Add("Zip must be digits, or * for all");
        // Lifted comparison with a null amount is false, so unset percentile or RV values never
        // count as negative.
        if (new[] { f.FeeAmount, f.Rv, f.Fee50th, f.Fee60th, f.Fee70th, f.Fee75th, f.Fee80th, f.Fee85th, f.Fee90th, f.Fee95th }.Any(v => v < 0))
            errors.Add("Amounts must not be negative");
        // Catches integer values cast into the enum that have no named member; a null indicator is
        // allowed.
        if (f.PctcIndicator is { } p && !Enum.IsDefined(p)) errors.Add("PCTC Indicator must be 0-9");
        return errors;
    }

    /// <summary>
    /// Copies without checking, so callers run Check first; code, modifier and ZIP are stored
    /// normalized, which keeps the duplicate query in SaveAsync and the prefix matching in pricing
    /// on the same form.
    /// </summary>
    public static void Apply(FeeScheduleLine l, IFeeScheduleLineFields f)
    {
        l.Zip = FeeScheduleRules.Norm(f.Zip);
        l.CptHcpcs = FeeScheduleRules.Norm(f.CptHcpcs);
        l.Modifier = FeeScheduleRules.Norm(f.Modifier);
        l.FeeAmount = f.FeeAmount;
        l.Rv = f.Rv;
        l.PctcIndicator = f.PctcIndicator;
        (l.Fee50th, l.Fee60th, l.Fee70th, l.Fee75th) = (f.Fee50th, f.Fee60th, f.Fee70th, f.Fee75th);
        (l.Fee80th, l.Fee85th, l.Fee90th, l.Fee95th) = (f.Fee80th, f.Fee85th, f.Fee90th, f.Fee95th);
    }

    /// <summary>Checks and writes a line of a schedule; another line with the same code, modifier and ZIP is an error.</summary>
    public static async Task SaveAsync(IApplicationDbContext db, FeeScheduleLine line, IFeeScheduleLineFields f, CancellationToken ct)
    {
        var errors = Check(f);
        // The same normalized values Apply will store, so the duplicate query compares like with
        // like.
        var (cpt, modifier, zip) = (FeeScheduleRules.Norm(f.CptHcpcs), FeeScheduleRules.Norm(f.Modifier), FeeScheduleRules.Norm(f.Zip));
        // The database is only queried when the fields are valid; excluding line.Id lets an update
        // keep its own code, modifier and ZIP.
        if (errors.Count == 0 && await db.FeeScheduleLines.AnyAsync(l => l.FeeScheduleId == line.FeeScheduleId && l.Id != line.Id
                && l.CptHcpcs == cpt && l.Modifier == modifier && l.Zip == zip, ct))
            errors.Add($"A line for {cpt}{(modifier.Length > 0 ? "-" + modifier : "")} and ZIP '{(zip.Length > 0 ? zip : "*")}' already exists");
        // All messages go out together under the "FeeScheduleLine" key, e.g. "A line for 99213-25
        // and ZIP '*' already exists" for code 99213, modifier 25 and a blank ZIP.
        FeeScheduleRules.ThrowIfAny(errors, "FeeScheduleLine");
        // Nothing is written to the entity until every check has passed, so a rejected save leaves
        // the line unchanged.
        Apply(line, f);
        await db.SaveChangesAsync(ct);
    }

    /// <summary>
    /// The organization is checked through the line's schedule, so a line id from another
    /// organization reads as not found.
    /// </summary>
    public static async Task<FeeScheduleLine> GetAsync(IApplicationDbContext db, Guid orgId, Guid id, CancellationToken ct) =>
        await db.FeeScheduleLines.FirstOrDefaultAsync(l => l.Id == id && l.FeeSchedule!.OrganizationId == orgId, ct)
        ?? throw new Common.Exceptions.NotFoundException("Fee schedule line not found.");
}
