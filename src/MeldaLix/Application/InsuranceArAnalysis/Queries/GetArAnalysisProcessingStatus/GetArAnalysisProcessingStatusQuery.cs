/*
 * Reports where a session's run stands, taking status and stage from the session and counting the
 * rows that hold an issue for the current stage.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisProcessingStatus;

public record GetArAnalysisProcessingStatusQuery(Guid SessionId) : IRequest<Result<ArAnalysisProcessingStatusDto>>;

/// <summary>Where the run is: its stage, whether it waits for the user, and how many rows the current stage holds at fault.</summary>
public record ArAnalysisProcessingStatusDto(Guid SessionId, ArAnalysisSessionStatus Status, ArAnalysisPipelineStage CurrentStage,
    bool AwaitingAction, string? Message, int ProgressPercent, int TotalRows, int RowsAtFaultInStage);

public class GetArAnalysisProcessingStatusQueryHandler(ArWorkspace ws) : IRequestHandler<GetArAnalysisProcessingStatusQuery, Result<ArAnalysisProcessingStatusDto>>
{
    public async Task<Result<ArAnalysisProcessingStatusDto>> Handle(GetArAnalysisProcessingStatusQuery request, CancellationToken ct)
    {
        if (await ws.FindAsync(request.SessionId, ct) is not { } s) return Result.NotFound();
        var rows = ArWorkspace.Rows(s);
        // Progress is the stage's enum value as a share of Completed's value, using integer
        // division: a stage value of 3 against a Completed value of 8 gives 37.
        return new ArAnalysisProcessingStatusDto(s.Id, s.Status, s.Stage, s.AwaitingAction, s.StatusMessage,
            (int)s.Stage * 100 / (int)ArAnalysisPipelineStage.Completed, rows.Count, rows.Count(r => r.HasIssue(s.Stage)));
    }
}
