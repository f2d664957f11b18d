/*
 * Carries a feature-request form to its handler. The second constructor accepts attachments before
 * the user agent and forwards them into the record's own order with UserId left null, so both call
 * orders build the same command.
 */
using MeldaLix.Application.Support.Common;
using MediatR;

namespace MeldaLix.Application.Support.Commands.SubmitFeatureRequest;

public record SubmitFeatureRequestCommand(
    string? Title,
    string? Priority,
    string? Frequency,
    string? ContactEmail,
    string? Description,
    string? ProblemStatement,
    string? UseCase,
    string? UserAgent,
    IReadOnlyList<SupportAttachmentDto>? Attachments,
    Guid? UserId = null) : IRequest<SubmitFeatureRequestResult>
{
    /// <summary>The form controller's argument order (attachments before user agent, no user id).</summary>
    public SubmitFeatureRequestCommand(string? title, string? priority, string? frequency, string? contactEmail,
        string? description, string? problemStatement, string? useCase, IReadOnlyList<SupportAttachmentDto>? attachments, string? userAgent)
        : this(title, priority, frequency, contactEmail, description, problemStatement, useCase, userAgent, attachments, null) { }
}
