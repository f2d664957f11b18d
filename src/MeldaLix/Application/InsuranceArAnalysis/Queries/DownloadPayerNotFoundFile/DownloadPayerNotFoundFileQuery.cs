/*
 * Returns the newest stored payer-not-found file of a session. Unlike the other download queries,
 * it is handled directly here rather than through ArDownloadHandler, and its query does not carry
 * the IArSessionRequest marker.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadPayerNotFoundFile;

public record DownloadPayerNotFoundFileQuery(Guid SessionId) : IRequest<Result<FileDto>>;

/// <summary>The payer-not-found rows; Invalid while the run has not written that file.</summary>
public class DownloadPayerNotFoundFileQueryHandler(ArWorkspace ws) : IRequestHandler<DownloadPayerNotFoundFileQuery, Result<FileDto>>
{
    /// <summary>
    /// A session outside the caller's organization gives NotFound. A session with no stored
    /// PayerNotFound file gives Invalid, keyed to SessionId, so a client can tell the two cases
    /// apart.
    /// </summary>
    public async Task<Result<FileDto>> Handle(DownloadPayerNotFoundFileQuery request, CancellationToken ct) =>
        await ws.FindAsync(request.SessionId, ct) is null ? Result.NotFound()
        : await ws.LatestFileAsync(request.SessionId, ArSessionFileKind.PayerNotFound, ct) is { } file ? file
        : Result.Invalid(new ValidationError("SessionId", "Payer-NotFound file is not yet available; it is written when the run finds unknown payers."));
}
