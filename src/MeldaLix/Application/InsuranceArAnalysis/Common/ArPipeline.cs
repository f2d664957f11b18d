using System.Globalization;
using System.Text.Json;
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.FeeSchedules;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Stage = MeldaLix.Domain.Enums.ArAnalysisPipelineStage;

namespace MeldaLix.Application.InsuranceArAnalysis.Common;

/// <summary>
/// Runs the stages of an AR analysis in order. A stage that finds rows at fault stops the run there, writes those
/// rows to its file and waits for an upload, a skip or a resume. After the checks the run waits for the
/// fee-schedule mode and then for the analysis inputs, which compute the figures.
/// </summary>
public static class ArPipeline
{
    public static readonly Stage[] CheckedStages = [Stage.ClaimIntegrity, Stage.PayerValidation, Stage.PlanValidation, Stage.ProviderParticipation, Stage.FacilityParticipation];

    public static ArSessionFileKind FileKindOf(Stage stage) => stage switch
    {
        Stage.ClaimIntegrity => ArSessionFileKind.ClaimIntegrityConflicts,
        Stage.PayerValidation => ArSessionFileKind.PayerNotFound,
        Stage.PlanValidation => ArSessionFileKind.PlanNotFound,
        Stage.ProviderParticipation => ArSessionFileKind.ProviderParticipationNotFound,
        Stage.FacilityParticipation => ArSessionFileKind.FacilityParticipationNotFound,
        _ => ArSessionFileKind.DataValidationErrors
    };

    public static bool IsWaitingAt(ARAnalysisSession s, params Stage[] stages) =>
        s.Status == ArAnalysisSessionStatus.InProgress && s.AwaitingAction && stages.Contains(s.Stage);

    /// <summary>Adds the stage's issues to the rows and returns how many rows are at fault.</summary>
    public static int Check(Stage stage, List<ArClaimRow> rows, ArReference refs)
    {
        foreach (var row in rows) row.Issues.RemoveAll(i => i.Stage == stage);
        void Add(ArClaimRow row, string message) => row.Issues.Add(new ArRowIssue(stage, message));
        switch (stage)
        {
            case Stage.DataValidation:
                foreach (var row in rows)
                    ArSheet.Validate(row).ForEach(m => Add(row, m));
                break;
            case Stage.ClaimIntegrity:
                foreach (var row in rows.Where(r => r.Amount("PaidAmount") + r.Amount("AdjustmentAmount") > r.Amount("BilledAmount")))
                    Add(row, "Paid and adjusted amounts exceed the billed amount.");
                foreach (var claim in rows.GroupBy(r => ArReference.Key(r.Get("ClaimId"))))
                {
                    var fields = new[] { "PatientName", "PayerName", "DateOfService" }
                        .Where(c => claim.Select(r => ArReference.Key(r.Get(c))).Distinct().Count() > 1).ToList();
                    if (fields.Count > 0)
                        foreach (var row in claim) Add(row, $"Claim {row.Get("ClaimId")} has conflicting {string.Join(", ", fields)} across its lines.");
                }
                break;
            case Stage.PayerValidation:
                foreach (var row in rows.Where(r => !refs.Payers.ContainsKey(ArReference.Key(r.Get("PayerName")))))
                    Add(row, $"Payer '{row.Get("PayerName")}' is not found among the organization's payers.");
                break;
            case Stage.PlanValidation:
                foreach (var row in rows.Where(r => r.Get("PlanName").Length > 0 && !refs.Plans.ContainsKey(ArReference.Key(r.Get("PlanName")))))
                    Add(row, $"Plan '{row.Get("PlanName")}' is not found among the organization's plans.");
                break;
            case Stage.ProviderParticipation:
                foreach (var row in rows.Where(r => r.Get("ProviderNpi").Length > 0 && !refs.ProviderPayers.Contains(ArReference.Pair(r.Get("ProviderNpi"), r.Get("PayerName")))))
                    Add(row, $"Provider NPI {row.Get("ProviderNpi")} has no active participation with payer '{row.Get("PayerName")}'.");
                break;
            case Stage.FacilityParticipation:
                foreach (var row in rows.Where(r => r.Get("FacilityName").Length > 0 && !refs.FacilityPayers.Contains(ArReference.Pair(r.Get("FacilityName"), r.Get("PayerName")))))
                    Add(row, $"Facility '{row.Get("FacilityName")}' has no active participation with payer '{row.Get("PayerName")}'.");
                break;
        }
        return rows.Count(r => r.HasIssue(stage));
    }

    /// <summary>Runs the checks from a stage on and saves nothing; the caller saves.</summary>
    public static async Task RunFromAsync(ArWorkspace ws, ARAnalysisSession s, Stage from, CancellationToken ct)
    {
        var rows = ArWorkspace.Rows(s);
        var refs = await ArReference.LoadAsync(ws.Db, s.OrganizationId, ct);
        s.Status = ArAnalysisSessionStatus.InProgress;
        foreach (var stage in CheckedStages.Where(x => x >= from))
        {
            var faults = Check(stage, rows, refs);
            ArWorkspace.SetRows(s, rows);
            if (faults > 0)
            {
                (s.Stage, s.AwaitingAction, s.StatusMessage) = (stage, true, $"{faults} row(s) need attention at the {stage} stage.");
                await ws.StoreAsync(s, FileKindOf(stage), $"{FileKindOf(stage)}.xlsx", ArSheet.WriteRows(rows.Where(r => r.HasIssue(stage)), stage),
                    s.StatusMessage, stage, ct);
                return;
            }
            ws.Log(s, $"{stage} passed.", stage);
        }
        (s.Stage, s.AwaitingAction, s.StatusMessage) = (Stage.FeeScheduleSelection, true, "Choose how fee schedules apply.");
        ws.Log(s, s.StatusMessage, s.Stage);
    }

    /// <summary>Goes on from a stage the session waits at: runs again from rerunFrom (the next stage when null).</summary>
    public static async Task<Result> ContinueAsync(ArWorkspace ws, Guid sessionId, Stage[] waitingAt, Stage? rerunFrom, string message,
        bool notFoundWhenNotWaiting, CancellationToken ct)
    {
        if (await ws.FindAsync(sessionId, ct) is not { } s) return Result.NotFound();
        if (!IsWaitingAt(s, waitingAt))
            return notFoundWhenNotWaiting ? Result.NotFound() : Result.Error($"The session is not waiting at the {string.Join(" or ", waitingAt)} stage.");
        ws.Log(s, message, s.Stage);
        await RunFromAsync(ws, s, rerunFrom ?? s.Stage + 1, ct);
        await ws.Db.SaveChangesAsync(ct);
        return Result.Success();
    }

    public static string RateKey(string payer, string code) => ArReference.Key(payer) + "|" + ArReference.Key(code);

    /// <summary>Each line's expected amount (fee-schedule rate, else the billed amount) and what is recoverable of it.</summary>
    public static void Compute(ARAnalysisSession s, List<ArClaimRow> rows, ArReference refs, Dictionary<int, decimal> entityRates)
    {
        var rates = s.FsMode == FeeScheduleApplicationMode.CustomFeeSchedule && s.CustomRatesJson is { } json
            ? JsonSerializer.Deserialize<Dictionary<string, decimal>>(json)! : [];
        var pct = (s.CommercialMedicareMultiplierPct ?? 100m) / 100m;
        var byEntity = s.FsMode == FeeScheduleApplicationMode.EntityFeeSchedules;
        foreach (var row in rows)
        {
            row.Payer = refs.PayerOf(row);
            var commercial = refs.IsCommercial(row);
            var units = ArSheet.TryNumber(row.Get("Units"), out var u) && u > 0 ? u : 1;
            decimal? rate = byEntity ? (entityRates.TryGetValue(row.RowNumber, out var e) ? e : null)
                : rates.TryGetValue(RateKey(row.Payer, row.Get("CptCode")), out var r)
                && (s.CustomFeeScheduleScope != CustomFeeScheduleScope.CommercialOnly || commercial) ? r : null;
            var factor = commercial && !byEntity && s.CommercialInStrategy != CommercialInStrategy.Custom ? pct : 1m;
            row.ExpectedAmount = rate is { } x ? Math.Round(x * units * factor, 2) : row.Amount("BilledAmount");
            row.RecoverableAmount = Math.Max(0, row.ExpectedAmount.Value - row.Amount("PaidAmount"));
        }
    }

    /// <summary>
    /// Unit rates by row number for the entity fee schedule mode. A line's entity is that of its facility (FacilityName),
    /// else the first of its rendering provider (ProviderNpi). A commercial line of an entity whose expected commercial
    /// amounts come from custom lines takes the allowed amount of the line for its payer and code; any other line takes
    /// the Medicare (Physician) fee of its code in the schedule selected for the facility's ZIP and the date of service,
    /// raised for a commercial line by the entity's expected percent of Medicare (else the session's multiplier).
    /// </summary>
    public static async Task<Dictionary<int, decimal>> EntityRatesAsync(IApplicationDbContext db, ARAnalysisSession s, List<ArClaimRow> rows,
        ArReference refs, CancellationToken ct)
    {
        var rates = new Dictionary<int, decimal>();
        if (s.FsMode != FeeScheduleApplicationMode.EntityFeeSchedules) return rates;
        var orgId = s.OrganizationId;
        var facilities = await db.Facilities.AsNoTracking().Where(f => f.OrganizationId == orgId)
            .Select(f => new { f.Name, f.EntityId, f.ZipCode }).ToListAsync(ct);
        var providers = await db.EntityProviders.AsNoTracking().Where(p => p.OrganizationId == orgId)
            .Select(p => new { p.Npi, EntityIds = p.Entities.Select(e => e.Id).ToList() }).ToListAsync(ct);
        var schedules = await db.EntityFeeSchedules.AsNoTracking().Include(e => e.CustomLines).Where(e => e.OrganizationId == orgId)
            .ToDictionaryAsync(e => e.EntityId, ct);
        foreach (var row in rows)
        {
            var facility = facilities.FirstOrDefault(f => ArReference.Key(f.Name) == ArReference.Key(row.Get("FacilityName")));
            var entityId = facility?.EntityId ?? providers.FirstOrDefault(p => p.Npi == row.Get("ProviderNpi").Trim())?.EntityIds.FirstOrDefault();
            if (entityId is not { } id || !schedules.TryGetValue(id, out var entity)) continue;
            var commercial = refs.IsCommercial(row);
            if (commercial && entity.ExpectedCommercialInStrategy == CommercialInStrategy.Custom)
            {
                var line = entity.CustomLines.FirstOrDefault(l => l.Kind == EntityFeeScheduleAmountKind.ExpectedCommercialIn
                    && ArReference.Key(l.PayerName) == ArReference.Key(refs.PayerOf(row))
                    && l.ServiceTypeCodes.Any(c => ArReference.Key(c) == ArReference.Key(row.Get("CptCode"))));
                if (line?.AmountAllowed is { } allowed) rates[row.RowNumber] = allowed;
                continue;
            }
            DateTime? date = DateTime.TryParse(row.Get("DateOfService"), CultureInfo.InvariantCulture, out var d) ? d : null;
            var selected = await FeeScheduleRules.SelectAsync(db, orgId, FeeScheduleCategory.Physician, null, null, facility?.ZipCode,
                date?.Year, date is { } q ? (q.Month + 2) / 3 : null, null, ct);
            if (selected == null) continue;
            var fee = await FeeScheduleRules.PriceAsync(db, orgId, await FeeScheduleRules.GetAsync(db, orgId, selected.FeeScheduleId, ct),
                row.Get("CptCode"), null, facility?.ZipCode, 1, ct);
            if (fee.UnitFee is { } medicare)
                rates[row.RowNumber] = medicare * (commercial ? entity.ExpectedMedicarePercent ?? s.CommercialMedicareMultiplierPct ?? 100m : 100m) / 100m;
        }
        return rates;
    }
}
