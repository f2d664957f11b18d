/*
 * Resumes a session at payer and plan validation. ArPipeline.ContinueAsync gets both stages in its
 * list and PayerValidation as its second stage argument, matching the message about re-validating
 * payers and plans.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.ResumePayerPlanValidation;

public record ResumePayerPlanValidationCommand(Guid SessionId) : IRequest<Result>;

public class ResumePayerPlanValidationCommandHandler(ArWorkspace ws) : IRequestHandler<ResumePayerPlanValidationCommand, Result>
{
    public Task<Result> Handle(ResumePayerPlanValidationCommand request, CancellationToken ct) =>
        ArPipeline.ContinueAsync(ws, request.SessionId, [ArAnalysisPipelineStage.PayerValidation, ArAnalysisPipelineStage.PlanValidation], ArAnalysisPipelineStage.PayerValidation, "Re-validating payers and plans.", false, ct);
}
