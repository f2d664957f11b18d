/*
 * Moves a session waiting at the analysis inputs back to fee schedule selection. It clears the
 * chosen mode and commercial strategy, logs the step and saves.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.RevertToFsModeSelection;

/// <summary>Goes back from the analysis inputs to choosing the fee schedule mode.</summary>
public record RevertToFsModeSelectionCommand(Guid SessionId) : IRequest<Result>;

public class RevertToFsModeSelectionCommandHandler(ArWorkspace ws) : IRequestHandler<RevertToFsModeSelectionCommand, Result>
{
    public async Task<Result> Handle(RevertToFsModeSelectionCommand r, CancellationToken ct)
    {
        if (await ws.FindAsync(r.SessionId, ct) is not { } s) return Result.NotFound();
        // Only a session waiting at AnalysisInputs can revert. The assignment below nulls FsMode
        // and CommercialInStrategy and returns Stage to FeeScheduleSelection, the stage
        // SetFsApplicationMode checks for.
        if (!ArPipeline.IsWaitingAt(s, ArAnalysisPipelineStage.AnalysisInputs))
            return Result.Error("The session is not past the fee schedule mode selection.");
        (s.FsMode, s.CommercialInStrategy, s.Stage, s.StatusMessage) = (null, null, ArAnalysisPipelineStage.FeeScheduleSelection, "Choose how fee schedules apply.");
        ws.Log(s, "Reverted to fee schedule mode selection.", ArAnalysisPipelineStage.FeeScheduleSelection);
        await ws.Db.SaveChangesAsync(ct);
        return Result.Success();
    }
}
