/*
 * Resumes a session held at provider participation. ArPipeline.ContinueAsync gets that stage both
 * as its one-item stage list and as its second stage argument, with false and the resume message.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.ResumeProviderParticipation;

public record ResumeProviderParticipationCommand(Guid SessionId) : IRequest<Result>;

public class ResumeProviderParticipationCommandHandler(ArWorkspace ws) : IRequestHandler<ResumeProviderParticipationCommand, Result>
{
    public Task<Result> Handle(ResumeProviderParticipationCommand request, CancellationToken ct) =>
        ArPipeline.ContinueAsync(ws, request.SessionId, [ArAnalysisPipelineStage.ProviderParticipation], ArAnalysisPipelineStage.ProviderParticipation, "Provider participation resumed.", false, ct);
}
