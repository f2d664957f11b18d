/*
 * Returns one session's settings and state together with the files stored for it. The files are
 * taken from the events that carry a storage path.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisSessionDetail;

public record GetArAnalysisSessionDetailQuery(Guid SessionId) : IRequest<Result<ArAnalysisSessionDetailDto>>;

public record ArSessionFileDto(ArSessionFileKind FileKind, string FileName, ArAnalysisPipelineStage Stage, DateTimeOffset OccurredAt);

public record ArAnalysisSessionDetailDto(Guid SessionId, string PracticeName, ArSourceType SourceType, ArAnalysisSessionStatus Status,
    ArAnalysisPipelineStage CurrentStage, bool AwaitingAction, string? StatusMessage, DateTimeOffset CreatedAt, string? CreatedBy,
    DateTimeOffset? ProcessedAt, string? ProcessedBy, string? IntakeFileName, FeeScheduleApplicationMode? FsMode,
    CommercialInStrategy? CommercialInStrategy, CustomFeeScheduleScope? CustomFeeScheduleScope, decimal? CommercialMedicareMultiplierPct,
    int TotalRows, IReadOnlyList<ArSessionFileDto> Files);

public class GetArAnalysisSessionDetailQueryHandler(ArWorkspace ws) : IRequestHandler<GetArAnalysisSessionDetailQuery, Result<ArAnalysisSessionDetailDto>>
{
    public async Task<Result<ArAnalysisSessionDetailDto>> Handle(GetArAnalysisSessionDetailQuery request, CancellationToken ct)
    {
        if (await ws.FindAsync(request.SessionId, ct) is not { } s) return Result.NotFound();
        // Files are listed in the order they were stored, and a kind stored twice appears twice,
        // whereas LatestFileAsync picks only the newest. FileName is read with the null-forgiving
        // operator for each such event.
        var files = await ws.Db.ARAnalysisSessionEvents.AsNoTracking().Where(e => e.ARAnalysisSessionId == s.Id && e.FileStoragePath != null)
            .OrderBy(e => e.OccurredAt).Select(e => new ArSessionFileDto(e.FileKind, e.FileName!, e.Stage, e.OccurredAt)).ToListAsync(ct);
        // TotalRows deserializes the whole RowsJson in order to count the rows.
        return new ArAnalysisSessionDetailDto(s.Id, s.PracticeName, s.SourceType, s.Status, s.Stage, s.AwaitingAction, s.StatusMessage, s.CreatedAt,
            s.CreatedBy, s.ProcessedAt, s.ProcessedBy, s.IntakeFileName, s.FsMode, s.CommercialInStrategy, s.CustomFeeScheduleScope,
            s.CommercialMedicareMultiplierPct, ArWorkspace.Rows(s).Count, files);
    }
}
