/*
 * Skips claim integrity conflicts through the shared ArSkipHandler, which gets the workspace and
 * the ClaimIntegrity stage.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SkipClaimIntegrityConflicts;

public record SkipClaimIntegrityConflictsCommand(Guid SessionId) : IRequest<Result>, IArSessionRequest;

public class SkipClaimIntegrityConflictsCommandHandler(ArWorkspace ws) : ArSkipHandler<SkipClaimIntegrityConflictsCommand>(ws, ArAnalysisPipelineStage.ClaimIntegrity);
