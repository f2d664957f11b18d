/*
 * Handles a feature request. Title and Description must be non-blank, or the result is Invalid
 * with one error per missing field. A valid request becomes a SupportRequest of kind
 * FeatureRequest with its Title stored as the Subject. The inherited RecordAsync then stores it,
 * uploads attachments and mails support before the id is returned.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Support.Common;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace MeldaLix.Application.Support.Commands.SubmitFeatureRequest;

public class SubmitFeatureRequestCommandHandler(IApplicationDbContext db, IFileStorageService files, IEmailSender email,
    ICurrentOrganizationIdProvider org, IConfiguration configuration, IHttpContextAccessor http)
    : SupportRequestRecorder(db, files, email, org, configuration, http), IRequestHandler<SubmitFeatureRequestCommand, SubmitFeatureRequestResult>
{
    public async Task<SubmitFeatureRequestResult> Handle(SubmitFeatureRequestCommand request, CancellationToken ct)
    {
        var errors = SupportRequestRecorder.Required(("Title", request.Title), ("Description", request.Description));
        if (errors.Count > 0)
            return SupportSubmissionResult.Fail<SubmitFeatureRequestResult>(errors);

        // Title goes into Subject, so the support mail subject reads [FeatureRequest] followed by
        // the title.
        var id = await RecordAsync(new SupportRequest
        {
            Kind = "FeatureRequest", UserId = request.UserId, Subject = request.Title!, Priority = request.Priority,
            Frequency = request.Frequency, ContactEmail = request.ContactEmail, Description = request.Description!,
            ProblemStatement = request.ProblemStatement, UseCase = request.UseCase, UserAgent = request.UserAgent,
        }, request.Attachments, ct);
        return new SubmitFeatureRequestResult { Id = id };
    }
}
