/*
 * Reads and edits a user's own profile. GetProfileAsync projects the user with role and
 * organization names in one query. UpdateProfileAsync applies only the fields given and saves
 * once, returning NotFound, Invalid or Conflict without saving when a check fails.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Users;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Infrastructure.Services;

public class ProfileService(IApplicationDbContext context) : IProfileService
{
    public async Task<Result<UserProfileResponse>> GetProfileAsync(Guid userId, CancellationToken cancellationToken = default)
    {
        var profile = await context.Users.Where(u => u.Id == userId).Select(u => new UserProfileResponse(
            u.Id, u.UserName, u.Email, u.FirstName, u.LastName, u.Phone, u.ProfilePictureUrl, u.RoleId,
            u.Role != null ? u.Role.Name : null, u.OrganizationId, u.Organization != null ? u.Organization.Name : null))
            .FirstOrDefaultAsync(cancellationToken);
        // Result<T> converts implicitly from a value, so returning the profile itself is the
        // success case.
        return profile is null ? Result.NotFound() : profile;
    }

    public async Task<Result> UpdateProfileAsync(Guid userId, string? userName, string? email, string? profilePictureUrl, string? newPassword, string? phone, CancellationToken cancellationToken = default)
    {
        var user = await context.Users.FirstOrDefaultAsync(u => u.Id == userId, cancellationToken);
        if (user is null) return Result.NotFound();
        if (!string.IsNullOrWhiteSpace(email))
        {
            email = email.Trim();
            if (!email.Contains('@')) return Result.Invalid(new ValidationError("Email", "A valid email is required."));
            // The case-insensitive check skips this user's own row, so resubmitting your current
            // e-mail, even with different letter case, is accepted.
            if (await context.Users.AnyAsync(u => u.Id != userId && u.Email.ToLower() == email.ToLower(), cancellationToken))
                return Result.Conflict($"A user with email '{email}' already exists.");
            user.Email = email;
        }
        // IsNullOrEmpty rather than the whitespace check, so a password made of spaces is still
        // length-checked and set.
        if (!string.IsNullOrEmpty(newPassword))
        {
            if (newPassword.Length < UserAccounts.MinPasswordLength)
                return Result.Invalid(new ValidationError("NewPassword", $"Password must be at least {UserAccounts.MinPasswordLength} characters."));
            UserAccounts.SetPassword(user, newPassword);
        }
        if (!string.IsNullOrWhiteSpace(userName)) user.UserName = userName.Trim();
        if (!string.IsNullOrWhiteSpace(profilePictureUrl)) user.ProfilePictureUrl = profilePictureUrl;
        // Unlike the other fields, phone is set whenever it is not null, so an empty string clears
        // it.
        if (phone != null) user.Phone = phone;
        // This is the only save. A check that fails earlier returns before this point, so nothing
        // is written for that call.
        await context.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
