/*
 * Returns a session's full event log, oldest first, once the session is found within the caller's
 * organization.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetSessionLog;

public record GetSessionLogQuery(Guid SessionId) : IRequest<Result<ArSessionLogResponseDto>>;

public record ArSessionLogEntryDto(DateTimeOffset OccurredAt, ArAnalysisPipelineStage Stage, string Message, ArSessionFileKind FileKind, string? FileName);

public record ArSessionLogResponseDto(Guid SessionId, IReadOnlyList<ArSessionLogEntryDto> Entries);

public class GetSessionLogQueryHandler(ArWorkspace ws) : IRequestHandler<GetSessionLogQuery, Result<ArSessionLogResponseDto>>
{
    public async Task<Result<ArSessionLogResponseDto>> Handle(GetSessionLogQuery request, CancellationToken ct)
    {
        if (await ws.FindAsync(request.SessionId, ct) is not { } s) return Result.NotFound();
        // Every event is included, plain messages and stored files alike; entries carry the file
        // name but not the storage path.
        var entries = await ws.Db.ARAnalysisSessionEvents.AsNoTracking().Where(e => e.ARAnalysisSessionId == s.Id).OrderBy(e => e.OccurredAt)
            .Select(e => new ArSessionLogEntryDto(e.OccurredAt, e.Stage, e.Message, e.FileKind, e.FileName)).ToListAsync(ct);
        return new ArSessionLogResponseDto(s.Id, entries);
    }
}
