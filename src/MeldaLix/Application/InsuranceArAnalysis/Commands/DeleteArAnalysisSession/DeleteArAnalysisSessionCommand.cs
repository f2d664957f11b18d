/*
 * Removes a session and every event row that refers to its Id in a single save. A session the
 * workspace cannot find yields NotFound.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.DeleteArAnalysisSession;

public record DeleteArAnalysisSessionCommand(Guid SessionId) : IRequest<Result>;

/// <summary>Deletes the session with its log; stored files stay on disk unreferenced.</summary>
public class DeleteArAnalysisSessionCommandHandler(ArWorkspace ws) : IRequestHandler<DeleteArAnalysisSessionCommand, Result>
{
    public async Task<Result> Handle(DeleteArAnalysisSessionCommand request, CancellationToken ct)
    {
        if (await ws.FindAsync(request.SessionId, ct) is not { } s) return Result.NotFound();
        // Events are loaded and marked for removal before the session itself, so both deletions
        // commit in the same SaveChangesAsync.
        ws.Db.ARAnalysisSessionEvents.RemoveRange(await ws.Db.ARAnalysisSessionEvents.Where(e => e.ARAnalysisSessionId == s.Id).ToListAsync(ct));
        ws.Db.ARAnalysisSessions.Remove(s);
        await ws.Db.SaveChangesAsync(ct);
        return Result.Success();
    }
}
