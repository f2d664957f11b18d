/*
 * Carries a contact-support form to its handler. The extra constructor takes attachments before
 * the user agent and leaves UserId null, so callers using either argument order build the same
 * record.
 */
using MeldaLix.Application.Support.Common;
using MediatR;

namespace MeldaLix.Application.Support.Commands.SubmitContactSupport;

public record SubmitContactSupportCommand(
    string? Subject,
    string? Category,
    string? Priority,
    string? ContactEmail,
    string? Description,
    string? UserAgent,
    IReadOnlyList<SupportAttachmentDto>? Attachments,
    Guid? UserId = null) : IRequest<SubmitContactSupportResult>
{
    /// <summary>The form controller's argument order (attachments before user agent, no user id).</summary>
    public SubmitContactSupportCommand(string? subject, string? category, string? priority, string? contactEmail,
        string? description, IReadOnlyList<SupportAttachmentDto>? attachments, string? userAgent)
        : this(subject, category, priority, contactEmail, description, userAgent, attachments, null) { }
}
