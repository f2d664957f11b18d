/*
 * Binds the PlanValidation stage to ArCorrectionsHandler. Corrected rows are merged and stored as
 * PlanNotFoundUpload, and because resume is false the upload does not rerun the checks.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadPlanNotFoundFile;

/// <summary>Takes the corrected plan rows; the run goes on with resume-payer-plan-validation.</summary>
public record UploadPlanNotFoundFileCommand(Guid SessionId, Stream File, string FileName) : IRequest<Result>, IArFileRequest;

public class UploadPlanNotFoundFileCommandHandler(ArWorkspace ws)
    : ArCorrectionsHandler<UploadPlanNotFoundFileCommand>(ws, ArAnalysisPipelineStage.PlanValidation, ArSessionFileKind.PlanNotFoundUpload, false);
