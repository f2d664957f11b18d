/*
 * Lets a caller download the intake file stored for a session by passing the Intake file kind to
 * the shared ArDownloadHandler base.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadIntakeFile;

public record DownloadIntakeFileQuery(Guid SessionId) : IRequest<Result<FileDto>>, IArSessionRequest;

public class DownloadIntakeFileQueryHandler(ArWorkspace ws) : ArDownloadHandler<DownloadIntakeFileQuery>(ws, ArSessionFileKind.Intake);
