using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Common;

public interface IArSessionRequest
{
    Guid SessionId { get; }
}

public interface IArFileRequest : IArSessionRequest
{
    Stream File { get; }
    string FileName { get; }
}

/// <summary>Gives the newest stored file of one kind of the caller's session.</summary>
public abstract class ArDownloadHandler<T>(ArWorkspace ws, ArSessionFileKind kind) : IRequestHandler<T, Result<FileDto>>
    where T : IArSessionRequest, IRequest<Result<FileDto>>
{
    public async Task<Result<FileDto>> Handle(T request, CancellationToken ct) =>
        await ws.FindAsync(request.SessionId, ct) is null ? Result.NotFound()
        : await ws.LatestFileAsync(request.SessionId, kind, ct) is { } file ? file : Result.NotFound();
}

/// <summary>Leaves the rows at fault of the stage the session waits at as they are and runs on.</summary>
public abstract class ArSkipHandler<T>(ArWorkspace ws, ArAnalysisPipelineStage stage) : IRequestHandler<T, Result>
    where T : IArSessionRequest, IRequest<Result>
{
    public Task<Result> Handle(T request, CancellationToken ct) =>
        ArPipeline.ContinueAsync(ws, request.SessionId, [stage], null, $"{stage} skipped; analysis resuming.", true, ct);
}

/// <summary>
/// Takes the user's corrected rows (matched by RowNumber) for the stage the session waits at, stores the file
/// and, when resume is set, checks again from that stage.
/// </summary>
public abstract class ArCorrectionsHandler<T>(ArWorkspace ws, ArAnalysisPipelineStage stage, ArSessionFileKind kind, bool resume)
    : IRequestHandler<T, Result> where T : IArFileRequest, IRequest<Result>
{
    public async Task<Result> Handle(T request, CancellationToken ct) => (await ArCorrections.TakeAsync(ws, stage, kind, resume, request, ct)).Result;
}

public static class ArCorrections
{
    /// <summary>What ArCorrectionsHandler does, with the number of corrected rows.</summary>
    public static async Task<(Result Result, int Rows)> TakeAsync(ArWorkspace ws, ArAnalysisPipelineStage stage, ArSessionFileKind kind,
        bool resume, IArFileRequest request, CancellationToken ct)
    {
        if (await ws.FindAsync(request.SessionId, ct) is not { } s || !ArPipeline.IsWaitingAt(s, stage)) return (Result.NotFound(), 0);
        var content = await ArWorkspace.BytesAsync(request.File, ct);
        List<ArClaimRow> fixes;
        try
        {
            fixes = ArSheet.ReadClaims(content, request.FileName).Rows;
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            return (Result.Invalid(new ValidationError("File", $"'{request.FileName}' is not a readable .xlsx or .csv file.")), 0);
        }
        if (fixes.Count == 0) return (Result.Invalid(new ValidationError("File", "The file has no rows.")), 0);

        var rows = ArWorkspace.Rows(s);
        var errors = new List<ValidationError>();
        foreach (var fix in fixes)
        {
            if (rows.Find(x => x.RowNumber == fix.RowNumber) is not { } row)
            {
                errors.Add(new ValidationError("File", $"Row {fix.RowNumber} is not a row of this session."));
                continue;
            }
            foreach (var (column, value) in fix.Values) row.Values[column] = value;
            errors.AddRange(ArSheet.Validate(row).Select(m => new ValidationError("File", $"Row {fix.RowNumber}: {m}")));
        }
        if (errors.Count > 0) return (Result.Invalid(errors), 0);

        ArWorkspace.SetRows(s, rows);
        await ws.StoreAsync(s, kind, request.FileName, content, $"{fixes.Count} corrected row(s) uploaded.", stage, ct);
        if (resume) await ArPipeline.RunFromAsync(ws, s, stage, ct);
        await ws.Db.SaveChangesAsync(ct);
        return (Result.Success(), fixes.Count);
    }
}

/// <summary>Takes the corrected rows of a participation file for the stage the session waits at and returns their count for review.</summary>
public abstract class ArParticipationUploadHandler<T, TPreview>(ArWorkspace ws, ArAnalysisPipelineStage stage, ArSessionFileKind kind,
    Func<int, string, TPreview> preview) : IRequestHandler<T, Result<TPreview>> where T : IArFileRequest, IRequest<Result<TPreview>>
{
    public async Task<Result<TPreview>> Handle(T request, CancellationToken ct)
    {
        var (result, rows) = await ArCorrections.TakeAsync(ws, stage, kind, false, request, ct);
        return result.IsSuccess ? preview(rows, Path.GetFileName(request.FileName)) : result;
    }
}
