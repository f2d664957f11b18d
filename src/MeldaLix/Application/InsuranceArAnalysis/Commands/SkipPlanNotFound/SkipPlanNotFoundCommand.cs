/*
 * Skips plans that were not found, through the shared ArSkipHandler, which gets the workspace and
 * the PlanValidation stage.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SkipPlanNotFound;

public record SkipPlanNotFoundCommand(Guid SessionId) : IRequest<Result>, IArSessionRequest;

public class SkipPlanNotFoundCommandHandler(ArWorkspace ws) : ArSkipHandler<SkipPlanNotFoundCommand>(ws, ArAnalysisPipelineStage.PlanValidation);
