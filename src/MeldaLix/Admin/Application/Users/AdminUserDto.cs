/*
 * Maps a User entity to the response shape of the admin-user commands, along with a short message
 * saying what was done.
 */
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Admin.Application.Users;

/// <summary>An admin user as the admin-users endpoints return it.</summary>
public record AdminUserDto(
    int AdminUserId, Guid Id, string UserName, string Email, string FirstName, string LastName, UserStatus Status,
    string StatusLabel, Guid? OrganizationId, Guid? RoleId, Guid? ManagerId, string Message)
{
    /// <summary>
    /// AdminUserId comes from the user's Number, not its Guid Id; StatusLabel is the enum name in
    /// upper case, e.g. Suspended becomes "SUSPENDED".
    /// </summary>
    public static AdminUserDto From(User u, string message) => new(u.Number, u.Id, u.UserName, u.Email, u.FirstName, u.LastName,
        u.Status, u.Status.ToString().ToUpperInvariant(), u.OrganizationId, u.RoleId, u.ManagerId, message);
}
