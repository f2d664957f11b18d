/*
 * Reads and updates the signed-in user's own profile, each call returning an Ardalis result. The
 * response record carries identity, contact, role and organization values.
 */
using Ardalis.Result;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>
/// The phone, picture, role and organization values are nullable, so a user may have none of them.
/// </summary>
public record UserProfileResponse(
    Guid Id, string UserName, string Email, string FirstName, string LastName, string? Phone, string? ProfilePictureUrl,
    Guid? RoleId, string? RoleName, Guid? OrganizationId, string? OrganizationName);

/// <summary>The signed-in user's own profile.</summary>
public interface IProfileService
{
    /// <summary>
    /// The caller passes the user id explicitly.
    /// </summary>
    Task<Result<UserProfileResponse>> GetProfileAsync(Guid userId, CancellationToken cancellationToken = default);

    /// <summary>Changes only the values given (null or empty: kept).</summary>
    Task<Result> UpdateProfileAsync(Guid userId, string? userName, string? email, string? profilePictureUrl, string? newPassword, string? phone, CancellationToken cancellationToken = default);
}
