/*
 * Lets a caller download a session's claim-integrity conflicts file; the query carries only the
 * session id, and the handler passes the ClaimIntegrityConflicts file kind to the shared
 * ArDownloadHandler base.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadClaimIntegrityConflictsFile;

public record DownloadClaimIntegrityConflictsFileQuery(Guid SessionId) : IRequest<Result<FileDto>>, IArSessionRequest;

public class DownloadClaimIntegrityConflictsFileQueryHandler(ArWorkspace ws) : ArDownloadHandler<DownloadClaimIntegrityConflictsFileQuery>(ws, ArSessionFileKind.ClaimIntegrityConflicts);
