/*
 * Starts the run of a draft session only when it holds rows and none of them carries a data
 * validation issue. It then runs the pipeline from claim integrity onward and saves the result.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.StartArAnalysis;

/// <summary>Starts the run of a draft session whose rows passed data validation; it stops at the first stage with rows at fault.</summary>
public record StartArAnalysisCommand(Guid SessionId) : IRequest<Result>;

public class StartArAnalysisCommandHandler(ArWorkspace ws) : IRequestHandler<StartArAnalysisCommand, Result>
{
    public async Task<Result> Handle(StartArAnalysisCommand request, CancellationToken ct)
    {
        if (await ws.FindAsync(request.SessionId, ct) is not { } s) return Result.NotFound();
        // Any status other than Draft means a run has already begun, so it cannot start again
        // here.
        if (s.Status != ArAnalysisSessionStatus.Draft) return Result.Error("The analysis has already started.");
        var rows = ArWorkspace.Rows(s);
        if (rows.Count == 0) return Result.Error("Upload the intake file before starting the analysis.");
        // All faulty rows must be fixed by re-uploading. For example, three faulty rows give the
        // message "3 row(s) have data validation errors".
        var faulty = rows.Count(r => r.HasIssue(ArAnalysisPipelineStage.DataValidation));
        if (faulty > 0)
            return Result.Error($"{faulty} row(s) have data validation errors; download them, correct the intake file and upload it again.");
        ws.Log(s, "AR analysis started.", ArAnalysisPipelineStage.DataValidation);
        // The run starts at ClaimIntegrity because ArIntake.LoadAsync already ran the data
        // validation check when the file was loaded.
        await ArPipeline.RunFromAsync(ws, s, ArAnalysisPipelineStage.ClaimIntegrity, ct);
        await ws.Db.SaveChangesAsync(ct);
        return Result.Success();
    }
}
