/*
 * Records the fee schedule mode and optional commercial strategy for a session waiting at fee
 * schedule selection. It then moves the session to the analysis inputs stage, logs the choice and
 * saves.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SetFsApplicationMode;

/// <summary>Chooses how fee schedules price the lines; the run then waits for the analysis inputs.</summary>
public record SetFsApplicationModeCommand(Guid SessionId, FeeScheduleApplicationMode Mode, CommercialInStrategy? CommercialInStrategy) : IRequest<Result>;

public class SetFsApplicationModeCommandHandler(ArWorkspace ws) : IRequestHandler<SetFsApplicationModeCommand, Result>
{
    public async Task<Result> Handle(SetFsApplicationModeCommand r, CancellationToken ct)
    {
        if (await ws.FindAsync(r.SessionId, ct) is not { } s) return Result.NotFound();
        if (!ArPipeline.IsWaitingAt(s, ArAnalysisPipelineStage.FeeScheduleSelection))
            return Result.Error("The session is not waiting for the fee schedule mode.");
        // Both enums are checked with Enum.IsDefined, and a null strategy is allowed. Either bad
        // value is reported under Mode.
        if (!Enum.IsDefined(r.Mode) || r.CommercialInStrategy is { } c && !Enum.IsDefined(c))
            return Result.Invalid(new ValidationError(nameof(r.Mode), "Unknown fee schedule mode or commercial strategy."));
        (s.FsMode, s.CommercialInStrategy, s.Stage, s.StatusMessage) = (r.Mode, r.CommercialInStrategy, ArAnalysisPipelineStage.AnalysisInputs, "Submit the analysis inputs.");
        ws.Log(s, $"Fee schedule mode {r.Mode} chosen.", ArAnalysisPipelineStage.FeeScheduleSelection);
        await ws.Db.SaveChangesAsync(ct);
        return Result.Success();
    }
}
