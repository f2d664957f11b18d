/*
 * Lets a user acknowledge the faults of a checked pipeline stage so the waiting session continues
 * past it.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.ConfirmContinueStage;

/// <summary>Acknowledges the rows at fault of a checked stage the session waits at and runs on.</summary>
public record ConfirmContinueStageCommand(Guid SessionId, ArAnalysisPipelineStage Stage) : IRequest<Result>;

public class ConfirmContinueStageCommandHandler(ArWorkspace ws) : IRequestHandler<ConfirmContinueStageCommand, Result>
{
    /// <summary>
    /// Only stages listed in ArPipeline.CheckedStages can be confirmed, and any other stage returns
    /// an error without loading the session. A valid stage is sent to ContinueAsync as a one-item
    /// list, with a null second stage, false and the resuming message.
    /// </summary>
    public Task<Result> Handle(ConfirmContinueStageCommand request, CancellationToken ct) =>
        ArPipeline.CheckedStages.Contains(request.Stage)
            ? ArPipeline.ContinueAsync(ws, request.SessionId, [request.Stage], null, $"{request.Stage} acknowledged; analysis resuming.", false, ct)
            : Task.FromResult(Result.Error($"The {request.Stage} stage is not one that can be confirmed."));
}
