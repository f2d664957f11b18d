/*
 * Skips payers that were not found, through the shared ArSkipHandler, which gets the workspace and
 * the PayerValidation stage.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.SkipPayerNotFound;

public record SkipPayerNotFoundCommand(Guid SessionId) : IRequest<Result>, IArSessionRequest;

public class SkipPayerNotFoundCommandHandler(ArWorkspace ws) : ArSkipHandler<SkipPayerNotFoundCommand>(ws, ArAnalysisPipelineStage.PayerValidation);
