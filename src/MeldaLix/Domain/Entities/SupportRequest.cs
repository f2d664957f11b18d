/*
 * Stores a support message or feature request, with its subject and description. Category,
 * priority, frequency, problem statement, use case, contact email, user, organization and
 * attachments are all optional.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

/// <summary>A recorded contact-support message or feature request.</summary>
public class SupportRequest : BaseAuditableEntity
{
    /// <summary>
    /// This free string tells the request types apart, and nothing here limits the values it may
    /// take.
    /// </summary>
    public string Kind { get; set; } = string.Empty;
    public Guid? UserId { get; set; }
    public Guid? OrganizationId { get; set; }
    public string Subject { get; set; } = string.Empty;
    public string? Category { get; set; }
    public string? Priority { get; set; }
    public string? Frequency { get; set; }
    public string? ContactEmail { get; set; }
    public string Description { get; set; } = string.Empty;
    public string? ProblemStatement { get; set; }
    public string? UseCase { get; set; }
    public string? UserAgent { get; set; }
    public List<string> AttachmentKeys { get; set; } = new();
}
