/*
 * Holds a user's organization link, e-mail, names, password hash and last access time; sign-in
 * matches e-mail case-insensitively, and registration stores it lowercased.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public partial class User : BaseAuditableEntity
{
    public Guid? OrganizationId { get; set; }
    public Organization? Organization { get; set; }
    public string Email { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string PasswordHash { get; set; } = string.Empty;
    public DateTime? LastAccessAt { get; set; }
}
