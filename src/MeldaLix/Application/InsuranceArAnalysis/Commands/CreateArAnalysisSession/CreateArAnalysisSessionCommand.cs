/*
 * Opens a session in the caller's organization after checking the organization, practice name and
 * source type, and can load an intake file in the same request. Everything is written by one
 * SaveChangesAsync at the end, so a rejected intake file returns before the new session is saved.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Commands.UploadArIntakeFile;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.CreateArAnalysisSession;

public record CreateArAnalysisSessionCommand(string PracticeName, ArSourceType SourceType, Stream? IntakeStream, string? IntakeFileName)
    : IRequest<Result<CreateArAnalysisSessionResult>>;

public record CreateArAnalysisSessionResult(Guid SessionId);

/// <summary>Opens a draft session of the caller's organization, loading the intake file when one is given.</summary>
public class CreateArAnalysisSessionCommandHandler(ArWorkspace ws) : IRequestHandler<CreateArAnalysisSessionCommand, Result<CreateArAnalysisSessionResult>>
{
    public async Task<Result<CreateArAnalysisSessionResult>> Handle(CreateArAnalysisSessionCommand r, CancellationToken ct)
    {
        // A caller with no organization gets Unauthorized before any input is validated.
        if (await ws.OrganizationIdAsync(ct) is not { } orgId) return Result.Unauthorized();
        if (string.IsNullOrWhiteSpace(r.PracticeName))
            return Result.Invalid(new ValidationError(nameof(r.PracticeName), "Practice name is required."));
        // Enum.IsDefined rejects numbers cast to ArSourceType that match no named member.
        if (!Enum.IsDefined(r.SourceType))
            return Result.Invalid(new ValidationError(nameof(r.SourceType), "Unknown source type."));

        // The practice name is stored trimmed, and CreatedBy comes from the workspace's current
        // user name.
        var s = new ARAnalysisSession
        {
            OrganizationId = orgId, PracticeName = r.PracticeName.Trim(), SourceType = r.SourceType, CreatedBy = await ws.UserNameAsync(ct)
        };
        ws.Db.ARAnalysisSessions.Add(s);
        ws.Log(s, "Session created.", ArAnalysisPipelineStage.Intake);
        if (r.IntakeStream is not null)
        {
            // A missing file name falls back to intake.xlsx. The name goes to ArSheet.ReadClaims
            // with the bytes and also appears in upload messages.
            var loaded = await ArIntake.LoadAsync(ws, s, r.IntakeStream, r.IntakeFileName ?? "intake.xlsx", ArSessionFileKind.Intake, ct);
            // Only the validation errors of a failed load are returned. The session was added to
            // the context but is never saved in that case.
            if (!loaded.IsSuccess) return Result.Invalid(loaded.ValidationErrors.ToList());
        }
        await ws.Db.SaveChangesAsync(ct);
        return new CreateArAnalysisSessionResult(s.Id);
    }
}
