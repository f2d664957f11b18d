/*
 * Records one MFA action of a user, with an optional reason and the id of whoever performed it.
 * The For factory builds these records.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

/// <summary>One MFA event of a user (CreatedAt is when it happened).</summary>
public class MfaAuditLog : BaseAuditableEntity
{
    public Guid UserId { get; set; }
    public User? User { get; set; }
    public Guid? OrganizationId { get; set; }
    public string Action { get; set; } = string.Empty;
    public string? Reason { get; set; }
    public Guid? PerformedById { get; set; }

    /// <summary>
    /// Copies the user's id and organization. When no performer is given, the user is recorded as
    /// having acted on their own account.
    /// </summary>
    public static MfaAuditLog For(User user, string action, Guid? performedById = null, string? reason = null) =>
        new() { UserId = user.Id, OrganizationId = user.OrganizationId, Action = action, PerformedById = performedById ?? user.Id, Reason = reason };
}
