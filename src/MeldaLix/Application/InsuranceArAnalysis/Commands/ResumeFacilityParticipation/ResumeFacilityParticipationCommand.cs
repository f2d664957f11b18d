/*
 * Resumes a session held at facility participation. ArPipeline.ContinueAsync gets that stage both
 * as its one-item stage list and as its second stage argument, with false and the resume message.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.ResumeFacilityParticipation;

public record ResumeFacilityParticipationCommand(Guid SessionId) : IRequest<Result>;

public class ResumeFacilityParticipationCommandHandler(ArWorkspace ws) : IRequestHandler<ResumeFacilityParticipationCommand, Result>
{
    public Task<Result> Handle(ResumeFacilityParticipationCommand request, CancellationToken ct) =>
        ArPipeline.ContinueAsync(ws, request.SessionId, [ArAnalysisPipelineStage.FacilityParticipation], ArAnalysisPipelineStage.FacilityParticipation, "Facility participation resumed.", false, ct);
}
