/*
 * Read-only row of the user list, with init-only properties holding a user's identity, status,
 * organization, role and module access. Text fields default to empty strings.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Users.Queries.GetUsers;

public class UserListItemDto
{
    public Guid Id { get; init; }
    public int Number { get; init; }
    public string UserName { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string FirstName { get; init; } = string.Empty;
    public string LastName { get; init; } = string.Empty;
    public UserStatus Status { get; init; }
    public Guid? OrganizationId { get; init; }
    public Guid? RoleId { get; init; }
    public string? RoleName { get; init; }
    /// <summary>
    /// Starts as an empty list, so a user with no module access gets an empty list rather than
    /// null.
    /// </summary>
    public List<Guid> ModuleIds { get; init; } = new();
    public bool IsAdminUser { get; init; }
    public string? CreatedBy { get; init; }
    public DateTime CreatedAt { get; init; }
}
