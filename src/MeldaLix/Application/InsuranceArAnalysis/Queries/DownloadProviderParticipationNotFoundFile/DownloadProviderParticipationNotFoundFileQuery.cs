/*
 * Lets a caller download a session's provider-participation-not-found file; the query carries only
 * the session id, and the handler passes the ProviderParticipationNotFound file kind to the shared
 * ArDownloadHandler base.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadProviderParticipationNotFoundFile;

public record DownloadProviderParticipationNotFoundFileQuery(Guid SessionId) : IRequest<Result<FileDto>>, IArSessionRequest;

public class DownloadProviderParticipationNotFoundFileQueryHandler(ArWorkspace ws) : ArDownloadHandler<DownloadProviderParticipationNotFoundFileQuery>(ws, ArSessionFileKind.ProviderParticipationNotFound);
