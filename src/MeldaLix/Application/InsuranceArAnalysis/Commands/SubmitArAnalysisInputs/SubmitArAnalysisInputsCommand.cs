/*
 * Completes a session waiting at the analysis inputs. It stores the commercial percent of Medicare
 * and loads the organization's reference data and entity rates. It then computes every row's
 * figures and marks the session completed with the time and user.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SubmitArAnalysisInputs;

/// <summary>Takes the commercial percent of Medicare, computes every line's figures and completes the analysis.</summary>
public record SubmitArAnalysisInputsCommand(Guid SessionId, decimal CommercialMedicareMultiplierPct) : IRequest<Result>;

public class SubmitArAnalysisInputsCommandHandler(ArWorkspace ws) : IRequestHandler<SubmitArAnalysisInputsCommand, Result>
{
    public async Task<Result> Handle(SubmitArAnalysisInputsCommand r, CancellationToken ct)
    {
        if (await ws.FindAsync(r.SessionId, ct) is not { } s) return Result.NotFound();
        if (!ArPipeline.IsWaitingAt(s, ArAnalysisPipelineStage.AnalysisInputs)) return Result.Error("Choose the fee schedule mode first.");
        // The allowed range is above 0 and up to 1000. Zero and negatives fail, 1000 passes and
        // 1000.01 fails.
        if (r.CommercialMedicareMultiplierPct is <= 0 or > 1000)
            return Result.Invalid(new ValidationError(nameof(r.CommercialMedicareMultiplierPct), "The commercial multiplier must be above 0 and at most 1000 percent."));
        // Custom fee schedule mode needs the uploaded custom rates before anything is computed.
        if (s.FsMode == FeeScheduleApplicationMode.CustomFeeSchedule && s.CustomRatesJson is null)
            return Result.Error("Upload the custom fee schedule first.");

        // The multiplier is set on the session before Compute, which receives the session.
        s.CommercialMedicareMultiplierPct = r.CommercialMedicareMultiplierPct;
        var rows = ArWorkspace.Rows(s);
        var refs = await ArReference.LoadAsync(ws.Db, s.OrganizationId, ct);
        ArPipeline.Compute(s, rows, refs, await ArPipeline.EntityRatesAsync(ws.Db, s, rows, refs, ct));
        // SetRows writes the computed rows back onto the session before the save.
        ArWorkspace.SetRows(s, rows);
        (s.Status, s.Stage, s.AwaitingAction, s.StatusMessage) = (ArAnalysisSessionStatus.Completed, ArAnalysisPipelineStage.Completed, false, "Analysis complete.");
        (s.ProcessedAt, s.ProcessedBy) = (DateTimeOffset.UtcNow, await ws.UserNameAsync(ct));
        ws.Log(s, "Analysis complete.", ArAnalysisPipelineStage.Completed);
        await ws.Db.SaveChangesAsync(ct);
        return Result.Success();
    }
}
