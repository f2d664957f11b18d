/*
 * Handles a contact-support submission. A blank Subject or Description makes the result Invalid
 * before anything is stored. Otherwise the fields are mapped onto a SupportRequest of kind
 * ContactSupport, and the inherited RecordAsync stores it with its attachments and mails it. The
 * handler then returns the new id.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Support.Common;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace MeldaLix.Application.Support.Commands.SubmitContactSupport;

public class SubmitContactSupportCommandHandler(IApplicationDbContext db, IFileStorageService files, IEmailSender email,
    ICurrentOrganizationIdProvider org, IConfiguration configuration, IHttpContextAccessor http)
    : SupportRequestRecorder(db, files, email, org, configuration, http), IRequestHandler<SubmitContactSupportCommand, SubmitContactSupportResult>
{
    public async Task<SubmitContactSupportResult> Handle(SubmitContactSupportCommand request, CancellationToken ct)
    {
        // Each blank field gives its own error, so whitespace in both Subject and Description
        // yields two errors and nothing is stored or mailed.
        var errors = SupportRequestRecorder.Required(("Subject", request.Subject), ("Description", request.Description));
        if (errors.Count > 0)
            return SupportSubmissionResult.Fail<SubmitContactSupportResult>(errors);

        var id = await RecordAsync(new SupportRequest
        {
            Kind = "ContactSupport", UserId = request.UserId, Subject = request.Subject!, Category = request.Category,
            Priority = request.Priority, ContactEmail = request.ContactEmail, Description = request.Description!,
            UserAgent = request.UserAgent,
        }, request.Attachments, ct);
        return new SubmitContactSupportResult { Id = id };
    }
}
