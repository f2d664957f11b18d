/*
 * Estimates the recovery service fee for a completed session. The session's report supplies the
 * recoverable amount, the tier containing that amount sets the percent, and the result gives the
 * fee and the net left to the practice. Tiers sent in the request override the organization's
 * stored tiers when at least one is given. Either set is ordered by MinAmount and checked by
 * TierRules before use.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisReport;
using MeldaLix.Application.RecoveryServiceFeeTiers.Commands.ReplaceRecoveryServiceFeeTiers;
using MeldaLix.Application.RecoveryServiceFeeTiers.Queries.GetRecoveryServiceFeeTiers;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.EstimateRecoveryServiceValue;

public record RecoveryFeeTierInput(decimal MinAmount, decimal? MaxAmount, decimal FeePercent);

/// <summary>Prices the recovery service on the session's recoverable amount, by the given tiers or else the organization's stored ones.</summary>
public record EstimateRecoveryServiceValueCommand(Guid SessionId, IReadOnlyList<RecoveryFeeTierInput>? Tiers) : IRequest<Result<RecoveryServiceEstimationResult>>;

public record RecoveryServiceEstimationResult(Guid SessionId, decimal RecoverableAmount, RecoveryFeeTierInput? AppliedTier,
    decimal EstimatedServiceFee, decimal NetRecoveryToPractice);

public class EstimateRecoveryServiceValueCommandHandler(ArWorkspace ws)
    : IRequestHandler<EstimateRecoveryServiceValueCommand, Result<RecoveryServiceEstimationResult>>
{
    public async Task<Result<RecoveryServiceEstimationResult>> Handle(EstimateRecoveryServiceValueCommand r, CancellationToken ct)
    {
        if (await ws.FindAsync(r.SessionId, ct) is not { } s) return Result.NotFound();
        // A null from ArAnalysisReportDto.Build is treated as an analysis that is not finished
        // yet.
        if (ArAnalysisReportDto.Build(s) is not { } report) return Result.Error("Complete the AR analysis before estimating the recovery service value.");
        // A null or empty Tiers list falls back to the organization's stored tiers, which are read
        // without change tracking.
        var tiers = r.Tiers is { Count: > 0 }
            ? r.Tiers.Select(t => new RecoveryServiceFeeTierDto(t.MinAmount, t.MaxAmount, t.FeePercent)).OrderBy(t => t.MinAmount).ToList()
            : await ws.Db.RecoveryServiceFeeTiers.AsNoTracking().Where(t => t.OrganizationId == s.OrganizationId).OrderBy(t => t.MinAmount)
                .Select(t => new RecoveryServiceFeeTierDto(t.MinAmount, t.MaxAmount, t.FeePercent)).ToListAsync(ct);
        // If neither the request nor the organization supplies a tier, the result is a validation
        // error rather than a zero fee.
        if (tiers.Count == 0) return Result.Invalid(new ValidationError(nameof(r.Tiers), "No recovery service fee tiers are set."));
        if (TierRules.Check(tiers) is { } error) return Result.Invalid(new ValidationError(nameof(r.Tiers), error));

        var amount = report.RecoverableAmount;
        // Tiers are half-open: MinAmount is inclusive, MaxAmount is exclusive and a null MaxAmount
        // has no upper bound. The first match in MinAmount order wins. For example, 12,500 against
        // 0–10,000 at 20% and 10,000–open at 15% picks the second tier.
        var tier = tiers.FirstOrDefault(t => amount >= t.MinAmount && (t.MaxAmount is null || amount < t.MaxAmount));
        // Continuing the example, 12,500 × 15 / 100 gives a fee of 1,875.00 and a net of
        // 10,625.00. The fee is rounded to cents with .NET's default to-even midpoint rounding. An
        // amount that matches no tier gets a zero fee, a null AppliedTier and the full amount as
        // net.
        var fee = tier is null ? 0 : Math.Round(amount * tier.FeePercent / 100m, 2);
        return new RecoveryServiceEstimationResult(s.Id, amount, tier is null ? null : new RecoveryFeeTierInput(tier.MinAmount, tier.MaxAmount, tier.FeePercent),
            fee, amount - fee);
    }
}
