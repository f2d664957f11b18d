/*
 * Loads an uploaded claims file into a draft session and answers with a validation summary. The
 * handler saves only when loading succeeds. ArIntake.LoadAsync is shared with session creation. It
 * reads the sheet, stores the file, and numbers appended rows after the existing ones. It then
 * validates the new rows, replaces the session's row set and stores an errors workbook whenever
 * any fault exists.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadArIntakeFile;

public record UploadArIntakeFileCommand(Guid SessionId, Stream File, string FileName) : IRequest<Result<ArIntakeValidationResult>>;

public record ArIntakeRowError(int RowNumber, string Message);

/// <summary>
/// IsValid is true only when at least one row exists and no error was found.
/// </summary>
public record ArIntakeValidationResult(bool IsValid, int TotalRows, int ValidRows, int ErrorRows,
    IReadOnlyList<string> MissingColumns, IReadOnlyList<ArIntakeRowError> Errors);

public class UploadArIntakeFileCommandHandler(ArWorkspace ws) : IRequestHandler<UploadArIntakeFileCommand, Result<ArIntakeValidationResult>>
{
    public async Task<Result<ArIntakeValidationResult>> Handle(UploadArIntakeFileCommand r, CancellationToken ct)
    {
        if (await ws.FindAsync(r.SessionId, ct) is not { } s) return Result.NotFound();
        var result = await ArIntake.LoadAsync(ws, s, r.File, r.FileName, ArSessionFileKind.Intake, ct);
        // A failed load returns without saving anything through the context in this request.
        if (result.IsSuccess) await ws.Db.SaveChangesAsync(ct);
        return result;
    }
}

/// <summary>
/// Loads an intake file (or appends a PM report) into a draft session: stores the file, checks each row's
/// structure and, when rows are at fault, writes them to the DataValidationErrors file.
/// </summary>
public static class ArIntake
{
    public static async Task<Result<ArIntakeValidationResult>> LoadAsync(ArWorkspace ws, ARAnalysisSession s, Stream file, string fileName,
        ArSessionFileKind kind, CancellationToken ct)
    {
        // Source files cannot change once the session leaves Draft. The same check also guards the
        // call from session creation.
        if (s.Status != ArAnalysisSessionStatus.Draft) return Result.Error("The analysis has already started; its source files can no longer change.");
        var content = await ArWorkspace.BytesAsync(file, ct);
        List<ArClaimRow> rows;
        List<string> missing;
        try
        {
            (rows, missing) = ArSheet.ReadClaims(content, fileName);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Any read failure except cancellation becomes a single File validation error, and the
            // file is not stored because StoreAsync runs only after a successful read.
            return Result.Invalid(new ValidationError("File", $"'{fileName}' is not a readable .xlsx or .csv file."));
        }

        await ws.StoreAsync(s, kind, fileName, content, $"{kind} file '{fileName}' uploaded.", ArAnalysisPipelineStage.Intake, ct);
        // An Intake upload replaces every row, while any other kind appends to the rows already on
        // the session.
        var existing = kind == ArSessionFileKind.Intake ? [] : ArWorkspace.Rows(s);
        // Appended rows continue the numbering. For example, an existing maximum of 11 gives an
        // offset of 10, so a new row numbered 2 becomes 12.
        var offset = existing.Count == 0 ? 0 : existing.Max(x => x.RowNumber) - 1;
        rows.ForEach(x => x.RowNumber += offset);
        // With missing columns none of the new rows is kept, while rows from earlier uploads
        // remain.
        if (missing.Count > 0) rows = [];
        // Only the new rows are checked here, and existing rows keep the issues they already
        // carry.
        ArPipeline.Check(ArAnalysisPipelineStage.DataValidation, rows, null!);
        var all = existing.Concat(rows).ToList();
        ArWorkspace.SetRows(s, all);
        if (kind == ArSessionFileKind.Intake) s.IntakeFileName = Path.GetFileName(fileName);

        // The error list covers every issue of every row, old and new, so an append still reports
        // earlier faults.
        var errors = all.SelectMany(x => x.Issues.Select(i => new ArIntakeRowError(x.RowNumber, i.Message))).ToList();
        // The missing-columns message goes first and is attributed to row 1.
        if (missing.Count > 0) errors.Insert(0, new ArIntakeRowError(1, "Missing column(s): " + string.Join(", ", missing)));
        var errorRows = all.Count(x => x.Issues.Count > 0);
        s.Stage = ArAnalysisPipelineStage.DataValidation;
        s.StatusMessage = errors.Count == 0 ? $"{all.Count} row(s) ready." : $"{errors.Count} data validation error(s) found.";
        if (errors.Count > 0)
        {
            // With missing columns there are no rows to write, so the errors file is a plain
            // RowNumber/Issue sheet. Otherwise the faulty rows themselves are written out with
            // their data validation issues.
            var errorsFile = missing.Count > 0
                ? ArSheet.Write("Errors", ["RowNumber", "Issue"], errors.Select(e => new object?[] { e.RowNumber, e.Message }))
                : ArSheet.WriteRows(all.Where(x => x.Issues.Count > 0), ArAnalysisPipelineStage.DataValidation);
            await ws.StoreAsync(s, ArSessionFileKind.DataValidationErrors, "DataValidationErrors.xlsx", errorsFile, s.StatusMessage, ArAnalysisPipelineStage.DataValidation, ct);
        }
        // A file with zero rows and no errors still comes back as not valid.
        return new ArIntakeValidationResult(errors.Count == 0 && all.Count > 0, all.Count, all.Count - errorRows, errorRows, missing, errors);
    }
}
