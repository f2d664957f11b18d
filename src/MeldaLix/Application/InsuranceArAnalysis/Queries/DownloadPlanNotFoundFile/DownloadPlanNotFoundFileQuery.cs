/*
 * Lets a caller download a session's plan-not-found file by passing the PlanNotFound file kind to
 * the shared ArDownloadHandler base.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadPlanNotFoundFile;

public record DownloadPlanNotFoundFileQuery(Guid SessionId) : IRequest<Result<FileDto>>, IArSessionRequest;

public class DownloadPlanNotFoundFileQueryHandler(ArWorkspace ws) : ArDownloadHandler<DownloadPlanNotFoundFileQuery>(ws, ArSessionFileKind.PlanNotFound);
