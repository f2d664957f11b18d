/*
 * Loads each practice-management report into the session, in the order given, through
 * ArIntake.LoadAsync as a PmReport file, then saves once. The first failing file stops the loop.
 * An invalid result passes its validation errors on, and any other failure becomes an error
 * carrying its first message.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Commands.UploadArIntakeFile;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadPmSourceReports;

public record PmFileInput(Stream Stream, string FileName);

/// <summary>Stores practice-management reports and adds their claim rows (intake columns) to the draft session.</summary>
public record UploadPmSourceReportsCommand(Guid SessionId, List<PmFileInput> Files) : IRequest<Result>;

public class UploadPmSourceReportsCommandHandler(ArWorkspace ws) : IRequestHandler<UploadPmSourceReportsCommand, Result>
{
    public async Task<Result> Handle(UploadPmSourceReportsCommand request, CancellationToken ct)
    {
        if (await ws.FindAsync(request.SessionId, ct) is not { } s) return Result.NotFound();
        foreach (var file in request.Files)
        {
            // Each caller stream is disposed once its load ends, including on an early return.
            await using var stream = file.Stream;
            var loaded = await ArIntake.LoadAsync(ws, s, stream, file.FileName, ArSessionFileKind.PmReport, ct);
            if (!loaded.IsSuccess) return loaded.Status == ResultStatus.Invalid ? Result.Invalid(loaded.ValidationErrors.ToList()) : Result.Error(loaded.Errors.First());
        }
        // This save is reached only when every file loaded.
        await ws.Db.SaveChangesAsync(ct);
        return Result.Success();
    }
}
