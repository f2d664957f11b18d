using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadClaimIntegrityConflictsFile;

/// <summary>Takes the corrected conflict rows and runs the checks again from claim integrity.</summary>
public record UploadClaimIntegrityConflictsFileCommand(Guid SessionId, Stream File, string FileName) : IRequest<Result>, IArFileRequest;

public class UploadClaimIntegrityConflictsFileCommandHandler(ArWorkspace ws)
    : ArCorrectionsHandler<UploadClaimIntegrityConflictsFileCommand>(ws, ArAnalysisPipelineStage.ClaimIntegrity, ArSessionFileKind.ClaimIntegrityConflictsUpload, true);
