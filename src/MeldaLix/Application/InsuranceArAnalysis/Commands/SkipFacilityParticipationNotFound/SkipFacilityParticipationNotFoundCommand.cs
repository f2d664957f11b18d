/*
 * Skips facility participation lookups that found nothing, through the shared ArSkipHandler, which
 * gets the workspace and the FacilityParticipation stage.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SkipFacilityParticipationNotFound;

public record SkipFacilityParticipationNotFoundCommand(Guid SessionId) : IRequest<Result>, IArSessionRequest;

public class SkipFacilityParticipationNotFoundCommandHandler(ArWorkspace ws) : ArSkipHandler<SkipFacilityParticipationNotFoundCommand>(ws, ArAnalysisPipelineStage.FacilityParticipation);
