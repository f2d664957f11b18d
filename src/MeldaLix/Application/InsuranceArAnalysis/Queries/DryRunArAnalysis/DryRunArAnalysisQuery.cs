/*
 * Previews a run: it loads the session's rows and the organization's reference data, runs six
 * pipeline checks in a fixed order, and reports how many rows each check flags, saving nothing.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DryRunArAnalysis;

public record DryRunArAnalysisQuery(Guid SessionId) : IRequest<Result<DryRunArAnalysisResult>>;

/// <summary>Rows at fault per check; only data validation errors block the start, the rest are warnings.</summary>
public record DryRunArAnalysisResult(bool HasBlockingIssues, int TotalIssuesFound, int TotalRows, int DataValidationErrors,
    int ClaimIntegrityConflicts, int PayersNotFound, int PlansNotFound, int ProviderParticipationsNotFound, int FacilityParticipationsNotFound);

/// <summary>Runs every check on the session's rows without changing the session.</summary>
public class DryRunArAnalysisQueryHandler(ArWorkspace ws) : IRequestHandler<DryRunArAnalysisQuery, Result<DryRunArAnalysisResult>>
{
    public async Task<Result<DryRunArAnalysisResult>> Handle(DryRunArAnalysisQuery request, CancellationToken ct)
    {
        // A missing session and a session with no rows both give NotFound.
        if (await ws.FindAsync(request.SessionId, ct) is not { } s || ArWorkspace.Rows(s) is not { Count: > 0 } rows) return Result.NotFound();
        var refs = await ArReference.LoadAsync(ws.Db, s.OrganizationId, ct);
        // The array order fixes which index each count lands at below. Index 0 must stay
        // DataValidation, since that count alone sets HasBlockingIssues.
        var counts = new[] { ArAnalysisPipelineStage.DataValidation, ArAnalysisPipelineStage.ClaimIntegrity, ArAnalysisPipelineStage.PayerValidation,
            ArAnalysisPipelineStage.PlanValidation, ArAnalysisPipelineStage.ProviderParticipation, ArAnalysisPipelineStage.FacilityParticipation }
            .Select(stage => ArPipeline.Check(stage, rows, refs)).ToArray();
        // TotalIssuesFound sums the per-check counts, so a row flagged by two checks counts twice:
        // counts 2, 1, 0, 0, 3, 0 give a total of 6.
        return new DryRunArAnalysisResult(counts[0] > 0, counts.Sum(), rows.Count, counts[0], counts[1], counts[2], counts[3], counts[4], counts[5]);
    }
}
