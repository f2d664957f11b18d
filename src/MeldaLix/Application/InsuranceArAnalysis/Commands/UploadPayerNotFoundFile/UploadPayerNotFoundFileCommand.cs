/*
 * Binds the PayerValidation stage to ArCorrectionsHandler. Corrected rows are merged and stored as
 * PayerNotFoundUpload, and because resume is false the checks are not run again here.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadPayerNotFoundFile;

/// <summary>Takes the corrected payer rows; the run goes on with resume-payer-plan-validation.</summary>
public record UploadPayerNotFoundFileCommand(Guid SessionId, Stream File, string FileName) : IRequest<Result>, IArFileRequest;

public class UploadPayerNotFoundFileCommandHandler(ArWorkspace ws)
    : ArCorrectionsHandler<UploadPayerNotFoundFileCommand>(ws, ArAnalysisPipelineStage.PayerValidation, ArSessionFileKind.PayerNotFoundUpload, false);
