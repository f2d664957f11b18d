/*
 * Binds the FacilityParticipation stage to ArParticipationUploadHandler. While the session waits
 * there, corrected rows are merged by RowNumber and the file is stored as
 * FacilityParticipationUpload. The checks are not rerun, and the preview returns the corrected row
 * count with the bare file name.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadFacilityParticipationNotFoundFile;

public record UploadFacilityParticipationNotFoundFileCommand(Guid SessionId, Stream File, string FileName) : IRequest<Result<FacilityParticipationUploadPreviewDto>>, IArFileRequest;

public record FacilityParticipationUploadPreviewDto(int TotalRows, string FileName);

public class UploadFacilityParticipationNotFoundFileCommandHandler(ArWorkspace ws) : ArParticipationUploadHandler<UploadFacilityParticipationNotFoundFileCommand, FacilityParticipationUploadPreviewDto>(
    ws, ArAnalysisPipelineStage.FacilityParticipation, ArSessionFileKind.FacilityParticipationUpload, (rows, name) => new FacilityParticipationUploadPreviewDto(rows, name));
