/*
 * Lets a caller download a session's data-validation errors file; the handler passes the
 * DataValidationErrors file kind to the shared ArDownloadHandler base with the session id.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadDataValidationErrorsFile;

public record DownloadDataValidationErrorsFileQuery(Guid SessionId) : IRequest<Result<FileDto>>, IArSessionRequest;

public class DownloadDataValidationErrorsFileQueryHandler(ArWorkspace ws) : ArDownloadHandler<DownloadDataValidationErrorsFileQuery>(ws, ArSessionFileKind.DataValidationErrors);
