/*
 * Gathers the checks, writing, selection and pricing of fee schedules. CheckAsync and Apply
 * validate and store schedule fields, with Norm giving codes, states and ZIPs the one form that
 * stored values and lookups are compared in. SelectAsync picks the active schedule for a claim
 * context: it maps the ZIP to a geography, loads the candidates and ranks them in memory.
 * PriceAsync asks FeeAsync for a fee; FeeAsync looks for a matching line, then follows the adopted
 * schedule, then the fallback category's selected schedule, recursively. A shared set of visited
 * schedule ids stops cycles, and each schedule's multiplier is applied as the fee returns through
 * it.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.FeeSchedules.Queries.GetCptFee;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleSelection;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules;

/// <summary>The fields a fee schedule is written from (create, update, import).</summary>
public interface IFeeScheduleFields
{
    string ScheduleCode { get; }
    FeeScheduleCategory Category { get; }
    string? State { get; }
    FeeScheduleGeoType GeoType { get; }
    string GeoCode { get; }
    string GeoName { get; }
    BillingType BillingType { get; }
    List<int> Years { get; }
    List<int> Quarters { get; }
    CalculationModel CalculationModel { get; }
    /// <summary>
    /// A schedule code or a schedule id as text; FindByRefAsync resolves it either way.
    /// </summary>
    string? AdoptFeeScheduleId { get; }
    /// <summary>
    /// Percent added to any fee the schedule gives, e.g. 10 turns 100.00 into 110.00 and -20 turns
    /// it into 80.00.
    /// </summary>
    decimal MultiplierPct { get; }
    /// <summary>
    /// Category whose selected schedule is tried when neither this schedule nor its adopted one has
    /// a line.
    /// </summary>
    FeeScheduleCategory? FallbackCategory { get; }
    FeeScheduleStatus Status { get; }
    string? Source { get; }
    string? Notes { get; }
}

/// <summary>Checks, writing, and the selection and pricing rules of fee schedules.</summary>
public static class FeeScheduleRules
{
    /// <summary>
    /// Turns a missing organization context into a ForbiddenAccessException, so callers always get
    /// a real id.
    /// </summary>
    public static async Task<Guid> RequireOrganizationAsync(this ICurrentOrganizationIdProvider provider, CancellationToken ct) =>
        await provider.GetCurrentOrganizationIdAsync(ct) ?? throw new ForbiddenAccessException("Organization context required.");

    public static void ThrowIfAny(List<string> errors, string key)
    {
        // An empty list is a no-op, so callers can pass the result of a check straight in.
        if (errors.Count > 0)
            throw new ValidationException(new Dictionary<string, string[]> { [key] = errors.ToArray() });
    }

    /// <summary>Trimmed upper case; "*" (all) is stored empty.</summary>
    public static string Norm(string? text)
    {
        // Examples: " 99213 " gives "99213", "ca" gives "CA", " * " gives "".
        var value = (text ?? string.Empty).Trim().ToUpperInvariant();
        return value == "*" ? string.Empty : value;
    }

    /// <summary>
    /// Scoped to the organization, so an id from another organization reads as not found.
    /// </summary>
    public static async Task<FeeSchedule> GetAsync(IApplicationDbContext db, Guid orgId, Guid id, CancellationToken ct) =>
        await db.FeeSchedules.FirstOrDefaultAsync(s => s.Id == id && s.OrganizationId == orgId, ct)
        ?? throw new NotFoundException("Fee schedule not found.");

    /// <summary>The schedule an AdoptFeeScheduleId names: by schedule code, or by id.</summary>
    public static Task<FeeSchedule?> FindByRefAsync(IApplicationDbContext db, Guid orgId, string reference, CancellationToken ct)
    {
        // Comparison is case-insensitive; text that is not a Guid leaves id as Guid.Empty, so only
        // the code can match.
        var code = reference.Trim().ToLower();
        var id = Guid.TryParse(code, out var g) ? g : Guid.Empty;
        // When several schedules match, the newest by CreatedAt is used.
        return db.FeeSchedules.Where(s => s.OrganizationId == orgId && (s.Id == id || s.ScheduleCode.ToLower() == code))
            .OrderByDescending(s => s.CreatedAt).FirstOrDefaultAsync(ct);
    }

    public static async Task<List<string>> CheckAsync(IApplicationDbContext db, Guid orgId, Guid? selfId, IFeeScheduleFields f, CancellationToken ct)
    {
        var errors = new List<string>();
        // Uniqueness is case-insensitive within the organization; selfId leaves the schedule being
        // updated out, and a null selfId on create compares against every schedule.
        var code = (f.ScheduleCode ?? string.Empty).Trim().ToLower();
        if (code.Length == 0) errors.Add("Schedule Code is required");
        else if (await db.FeeSchedules.AnyAsync(s => s.OrganizationId == orgId && s.Id != selfId && s.ScheduleCode.ToLower() == code, ct))
            errors.Add($"Schedule code '{f.ScheduleCode!.Trim()}' already exists");
        // Enum.IsDefined rejects integers cast into an enum without a named member; a null
        // fallback category is allowed.
        if (!Enum.IsDefined(f.Category) || !Enum.IsDefined(f.GeoType) || !Enum.IsDefined(f.BillingType) || !Enum.IsDefined(f.CalculationModel)
            || f.FallbackCategory is { } fb && !Enum.IsDefined(fb))
            errors.Add("Category, Geo Type, Billing Type, Calculation Model or Fallback Category is not a known value");
        if (f.GeoType == FeeScheduleGeoType.State && string.IsNullOrWhiteSpace(f.State))
            errors.Add("State is required for a state schedule");
        // Null lists count as empty, which means every year or every quarter.
        if ((f.Years ?? []).Any(y => y is < 1900 or > 2200)) errors.Add("Years must be between 1900 and 2200");
        if ((f.Quarters ?? []).Any(q => q is < 1 or > 4)) errors.Add("Quarters must be between 1 and 4");
        // At -100 the pricing factor 1 + pct/100 is zero, and below it the fee turns negative.
        if (f.MultiplierPct <= -100) errors.Add("Multiplier Pct must be greater than -100");
        // The reference must resolve within the organization and not to the schedule itself;
        // longer cycles are cut at pricing time by the visited set in FeeAsync.
        if (!string.IsNullOrWhiteSpace(f.AdoptFeeScheduleId)
            && (await FindByRefAsync(db, orgId, f.AdoptFeeScheduleId, ct) is not { } adopted || adopted.Id == selfId))
            errors.Add($"Adopted fee schedule '{f.AdoptFeeScheduleId.Trim()}' not found");
        return errors;
    }

    public static void Apply(FeeSchedule s, IFeeScheduleFields f)
    {
        // Assumes CheckAsync has passed, so ScheduleCode is not null; the code keeps its case and
        // is only trimmed.
        s.ScheduleCode = f.ScheduleCode.Trim();
        s.Category = f.Category;
        // A blank state is stored as null, not as an empty string.
        s.State = string.IsNullOrWhiteSpace(f.State) ? null : Norm(f.State);
        s.GeoType = f.GeoType;
        s.GeoCode = Norm(f.GeoCode);
        s.GeoName = (f.GeoName ?? string.Empty).Trim();
        s.BillingType = f.BillingType;
        // Duplicates removed and sorted, e.g. [2024, 2023, 2024] is stored as [2023, 2024]; empty
        // still means all years.
        s.Years = (f.Years ?? []).Distinct().Order().ToList();
        s.Quarters = (f.Quarters ?? []).Distinct().Order().ToList();
        s.CalculationModel = f.CalculationModel;
        s.AdoptFeeScheduleId = string.IsNullOrWhiteSpace(f.AdoptFeeScheduleId) ? null : f.AdoptFeeScheduleId.Trim();
        s.MultiplierPct = f.MultiplierPct;
        s.FallbackCategory = f.FallbackCategory;
        s.Status = f.Status;
        s.Source = f.Source;
        s.Notes = f.Notes;
    }

    /// <summary>ZIP family of a schedule category for the ZIP-to-geography mappings.</summary>
    public static ZipGeoFsCategory ZipFamily(FeeScheduleCategory category) => category switch
    {
        FeeScheduleCategory.Inpatient => ZipGeoFsCategory.Inpatient,
        FeeScheduleCategory.Outpatient or FeeScheduleCategory.Asc => ZipGeoFsCategory.Outpatient,
        _ => ZipGeoFsCategory.Clinical
    };

    /// <summary>
    /// Selection: active schedules of the category (and billing type) whose years and quarters hold the date (empty = all)
    /// and whose geography holds the claim: National always, State by state, Locality by the ZIP's mapped geo code,
    /// Zip when the ZIP starts with the schedule's geo code. The most specific geography wins, then a schedule naming
    /// years, then one naming quarters, then the latest year, then the newest.
    /// </summary>
    public static async Task<FeeScheduleSelectionResult?> SelectAsync(IApplicationDbContext db, Guid orgId, FeeScheduleCategory category,
        BillingType? billingType, string? state, string? zip, int? year, int? quarter, Guid? excludeId, CancellationToken ct)
    {
        // Normalized so a "*" or blank ZIP or state is treated as not given.
        zip = Norm(zip);
        state = Norm(state);
        var family = ZipFamily(category);
        // Takes the mapping of the ZIP's family with the latest year not after the claim year, or
        // the latest of any year when no year is given.
        var mapping = zip.Length == 0 ? null : await db.ZipGeoMappings
            .Where(m => m.OrganizationId == orgId && m.IsActive && m.FsCategory == family && m.Zip == zip && (year == null || m.Year <= year))
            .OrderByDescending(m => m.Year).FirstOrDefaultAsync(ct);
        // A state passed in wins over the mapped state.
        if (state.Length == 0 && mapping != null) state = mapping.State;
        // Empty when there is no mapping, which then keeps every Locality schedule out.
        var geoCode = Norm(mapping?.GeoCode);

        // Candidates are loaded first and filtered in memory for the year and quarter lists and
        // the geography switch; excludeId lets a fallback lookup skip the schedule asking for it.
        var candidates = await db.FeeSchedules.AsNoTracking()
            .Where(s => s.OrganizationId == orgId && s.Category == category && s.Status == FeeScheduleStatus.Active && s.Id != excludeId
                && (billingType == null || s.BillingType == billingType))
            .ToListAsync(ct);
        // The ranking sorts GeoType by its numeric value, highest first; then a schedule naming
        // years beats one for all years, one naming quarters beats one for all quarters, the
        // highest listed year wins (0 when none is listed), then the newest. For example, with
        // year 2024, two National schedules with Years [] and [2024] go to the second. A Zip
        // schedule with GeoCode "941" holds ZIP "94105" by prefix.
        var chosen = candidates
            .Where(s => (year == null || s.Years.Count == 0 || s.Years.Contains(year.Value))
                && (quarter == null || s.Quarters.Count == 0 || s.Quarters.Contains(quarter.Value)))
            .Where(s => s.GeoType switch
            {
                FeeScheduleGeoType.National => true,
                FeeScheduleGeoType.State => state.Length > 0 && (s.State ?? s.GeoCode) == state,
                FeeScheduleGeoType.Locality => geoCode.Length > 0 && s.GeoCode == geoCode,
                FeeScheduleGeoType.Zip => zip.Length > 0 && s.GeoCode.Length > 0 && zip.StartsWith(s.GeoCode),
                _ => false
            })
            .OrderByDescending(s => s.GeoType).ThenByDescending(s => s.Years.Count > 0).ThenByDescending(s => s.Quarters.Count > 0)
            .ThenByDescending(s => s.Years.DefaultIfEmpty().Max()).ThenByDescending(s => s.CreatedAt)
            .FirstOrDefault();
        // State reports the given or mapped state when there is one, else the schedule's;
        // MatchedOn is the name of the chosen GeoType.
        return chosen == null ? null : new FeeScheduleSelectionResult
        {
            FeeScheduleId = chosen.Id, ScheduleCode = chosen.ScheduleCode, Category = chosen.Category, BillingType = chosen.BillingType,
            GeoType = chosen.GeoType, GeoCode = chosen.GeoCode, GeoName = chosen.GeoName, State = state.Length > 0 ? state : chosen.State,
            Zip = zip.Length > 0 ? zip : null, Year = year, Quarter = quarter, MappedGeoCode = mapping?.GeoCode,
            CaseMixGroupCode = mapping?.CaseMixGroupCode, MatchedOn = chosen.GeoType.ToString()
        };
    }

    /// <summary>
    /// Fee of a code in a schedule: its own best line (exact modifier before an all-modifier line, the longest ZIP
    /// match before an all-ZIP line), else the fee of the schedule it adopts, else that of the schedule selected for its
    /// fallback category (same billing type, state and ZIP). The schedule's MultiplierPct is added to whichever fee it
    /// gives, and the unit fee is multiplied by the units (default 1).
    /// </summary>
    public static async Task<CptFeeResult> PriceAsync(IApplicationDbContext db, Guid orgId, FeeSchedule schedule, string cptHcpcs,
        string? modifier, string? zip, decimal? units, CancellationToken ct)
    {
        // The normalized request is echoed back with Units defaulting to 1; Found stays false and
        // the fee fields stay null when no fee is found.
        var result = new CptFeeResult
        {
            FeeScheduleId = schedule.Id, ScheduleCode = schedule.ScheduleCode, CptHcpcs = Norm(cptHcpcs), Modifier = Norm(modifier),
            Zip = Norm(zip), Units = units ?? 1
        };
        // A fresh visited set for each pricing call, shared across the adoption and fallback
        // branches.
        var found = await FeeAsync(db, orgId, schedule, result, new HashSet<Guid>(), ct);
        if (found is not { } fee) return result;
        result.Found = true;
        // The unit and total fees are each rounded from the unrounded amount with default banker's
        // rounding: an amount of 10.005 for 3 units gives a UnitFee of 10.00 and a TotalFee of
        // 30.02 (from 30.015), not 30.00.
        result.UnitFee = Math.Round(fee.Amount, 2);
        result.TotalFee = Math.Round(fee.Amount * result.Units, 2);
        result.Source = fee.Source;
        // The schedule whose line supplied the fee, which after adoption or fallback is not the
        // priced schedule; RV and PCTC come from that same line.
        result.SourceFeeScheduleId = fee.From.Id;
        result.SourceScheduleCode = fee.From.ScheduleCode;
        result.Rv = fee.Line.Rv;
        result.PctcIndicator = fee.Line.PctcIndicator;
        return result;
    }

    /// <summary>
    /// Returns the fee with its source label, the schedule it came from and the line it used, or
    /// null when no schedule in the chain has a matching line.
    /// </summary>
    private static async Task<(decimal Amount, string Source, FeeSchedule From, FeeScheduleLine Line)?> FeeAsync(IApplicationDbContext db,
        Guid orgId, FeeSchedule s, CptFeeResult ask, HashSet<Guid> seen, CancellationToken ct)
    {
        // A schedule already visited yields null, so adoption or fallback cycles end instead of
        // recursing without limit.
        if (!seen.Add(s.Id)) return null;
        // Every line of the code is loaded, and modifier and ZIP matching happens in memory.
        var lines = await db.FeeScheduleLines.AsNoTracking().Where(l => l.FeeScheduleId == s.Id && l.CptHcpcs == ask.CptHcpcs).ToListAsync(ct);
        // A line matches on the exact modifier or a blank one, and on a blank ZIP or a ZIP that is
        // a prefix of the asked ZIP. The modifier outranks ZIP length: with modifier 26 and ZIP
        // 94105, a line (26, blank ZIP) beats a line (blank modifier, 941). A blank asked ZIP only
        // matches blank-ZIP lines.
        var line = lines
            .Where(l => (l.Modifier == ask.Modifier || l.Modifier.Length == 0) && (l.Zip.Length == 0 || ask.Zip.StartsWith(l.Zip)))
            .OrderByDescending(l => l.Modifier.Length > 0).ThenByDescending(l => l.Zip.Length).FirstOrDefault();
        (decimal Amount, string Source, FeeSchedule From, FeeScheduleLine Line)? fee = line == null ? null : (BaseFee(line, s.CalculationModel), "Schedule", s, line);
        // An adopted fee is relabeled "Adopted" even when the adopted schedule found it through
        // its own adoption or fallback.
        if (fee == null && s.AdoptFeeScheduleId != null && await FindByRefAsync(db, orgId, s.AdoptFeeScheduleId, ct) is { } adopted
            && await FeeAsync(db, orgId, adopted, ask, seen, ct) is { } a)
            fee = a with { Source = "Adopted" };
        // The fallback selection uses this schedule's billing type and state and the asked ZIP,
        // ignores year and quarter, and leaves this schedule out.
        if (fee == null && s.FallbackCategory is { } category
            && await SelectAsync(db, orgId, category, s.BillingType, s.State, ask.Zip, null, null, s.Id, ct) is { } selected
            && await FeeAsync(db, orgId, await GetAsync(db, orgId, selected.FeeScheduleId, ct), ask, seen, ct) is { } f)
            fee = f with { Source = "Fallback" };
        // Each schedule on the way back applies its own multiplier, so they compound: a base of
        // 100 from an adopted schedule at 5% priced through one at 10% gives 100 × 1.05 × 1.10 =
        // 115.50.
        return fee is { } x ? x with { Amount = x.Amount * (1 + s.MultiplierPct / 100m) } : null;
    }

    /// <summary>
    /// A percentile model reads its column and falls back to FeeAmount when that column is null;
    /// any model that is not a percentile uses FeeAmount. For example, Percentile75 with Fee75th
    /// null gives FeeAmount.
    /// </summary>
    public static decimal BaseFee(FeeScheduleLine l, CalculationModel model) => (model switch
    {
        CalculationModel.Percentile50 => l.Fee50th,
        CalculationModel.Percentile60 => l.Fee60th,
        CalculationModel.Percentile70 => l.Fee70th,
        CalculationModel.Percentile75 => l.Fee75th,
        CalculationModel.Percentile80 => l.Fee80th,
        CalculationModel.Percentile85 => l.Fee85th,
        CalculationModel.Percentile90 => l.Fee90th,
        CalculationModel.Percentile95 => l.Fee95th,
        _ => null
    }) ?? l.FeeAmount;
}
