/*
 * Gathers troubleshooting counts for one session from two sources: the rows held in the session's
 * JSON and the session's event log in the database.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisDiagnostics;

public record GetArAnalysisDiagnosticsQuery(Guid SessionId) : IRequest<Result<ArAnalysisDiagnosticsDto>>;

/// <summary>Counts for troubleshooting a run: rows, rows at fault by stage, log entries and stored files.</summary>
public record ArAnalysisDiagnosticsDto(Guid SessionId, ArAnalysisSessionStatus Status, ArAnalysisPipelineStage CurrentStage, bool AwaitingAction,
    string? StatusMessage, int TotalRows, int RowsWithIssues, IReadOnlyDictionary<string, int> RowsAtFaultByStage, int LogEntries, int StoredFiles,
    DateTimeOffset? LastEventAt);

public class GetArAnalysisDiagnosticsQueryHandler(ArWorkspace ws) : IRequestHandler<GetArAnalysisDiagnosticsQuery, Result<ArAnalysisDiagnosticsDto>>
{
    public async Task<Result<ArAnalysisDiagnosticsDto>> Handle(GetArAnalysisDiagnosticsQuery request, CancellationToken ct)
    {
        if (await ws.FindAsync(request.SessionId, ct) is not { } s) return Result.NotFound();
        var rows = ArWorkspace.Rows(s);
        // Only each event's time and whether it stored a file are fetched, which is all the counts
        // and the latest time need.
        var events = await ws.Db.ARAnalysisSessionEvents.AsNoTracking().Where(e => e.ARAnalysisSessionId == s.Id)
            .Select(e => new { e.OccurredAt, Stored = e.FileStoragePath != null }).ToListAsync(ct);
        // Stages are made distinct per row first, so a row counts once per stage. A row with two
        // DataValidation issues and one PayerValidation issue adds 1 to each of those two keys.
        var byStage = rows.SelectMany(r => r.Issues.Select(i => i.Stage).Distinct()).GroupBy(x => x.ToString()).ToDictionary(g => g.Key, g => g.Count());
        // Max throws on an empty sequence, so it is guarded; with no events, LastEventAt is null.
        return new ArAnalysisDiagnosticsDto(s.Id, s.Status, s.Stage, s.AwaitingAction, s.StatusMessage, rows.Count, rows.Count(r => r.Issues.Count > 0),
            byStage, events.Count, events.Count(e => e.Stored), events.Count == 0 ? null : events.Max(e => e.OccurredAt));
    }
}
