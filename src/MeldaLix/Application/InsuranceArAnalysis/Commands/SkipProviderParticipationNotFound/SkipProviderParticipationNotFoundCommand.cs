/*
 * Skips provider participation lookups that found nothing, through the shared ArSkipHandler, which
 * gets the workspace and the ProviderParticipation stage.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SkipProviderParticipationNotFound;

public record SkipProviderParticipationNotFoundCommand(Guid SessionId) : IRequest<Result>, IArSessionRequest;

public class SkipProviderParticipationNotFoundCommandHandler(ArWorkspace ws) : ArSkipHandler<SkipProviderParticipationNotFoundCommand>(ws, ArAnalysisPipelineStage.ProviderParticipation);
