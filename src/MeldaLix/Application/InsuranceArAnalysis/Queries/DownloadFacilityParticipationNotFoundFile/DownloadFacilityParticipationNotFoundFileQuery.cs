/*
 * Lets a caller download a session's facility-participation-not-found file; the query carries only
 * the session id, and the handler passes the FacilityParticipationNotFound file kind to the shared
 * ArDownloadHandler base.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadFacilityParticipationNotFoundFile;

public record DownloadFacilityParticipationNotFoundFileQuery(Guid SessionId) : IRequest<Result<FileDto>>, IArSessionRequest;

public class DownloadFacilityParticipationNotFoundFileQueryHandler(ArWorkspace ws) : ArDownloadHandler<DownloadFacilityParticipationNotFoundFileQuery>(ws, ArSessionFileKind.FacilityParticipationNotFound);
