/*
 * Binds the ProviderParticipation stage to ArParticipationUploadHandler. While the session waits
 * there, corrected rows are merged by RowNumber and stored as ProviderParticipationUpload without
 * a rerun, and the corrected count and bare file name come back as the preview.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadProviderParticipationNotFoundFile;

public record UploadProviderParticipationNotFoundFileCommand(Guid SessionId, Stream File, string FileName) : IRequest<Result<ProviderParticipationUploadPreviewDto>>, IArFileRequest;

public record ProviderParticipationUploadPreviewDto(int TotalRows, string FileName);

public class UploadProviderParticipationNotFoundFileCommandHandler(ArWorkspace ws) : ArParticipationUploadHandler<UploadProviderParticipationNotFoundFileCommand, ProviderParticipationUploadPreviewDto>(
    ws, ArAnalysisPipelineStage.ProviderParticipation, ArSessionFileKind.ProviderParticipationUpload, (rows, name) => new ProviderParticipationUploadPreviewDto(rows, name));
