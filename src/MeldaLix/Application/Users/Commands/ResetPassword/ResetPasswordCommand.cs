/*
 * Resets a password with a mailed token. The handler checks the new password and its confirmation
 * first, then finds the user by trimmed, case-insensitive email. It accepts only a non-empty token
 * equal to the stored PasswordSetupToken that has not yet expired. Any failure of that lookup or
 * token check returns the same Error message, so the reply does not say which part was wrong. On
 * success the password is set and saved.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Users.Commands.ResetPassword;

/// <summary>Body of api/Users/reset-password.</summary>
public record ResetPasswordRequest(string Email, string ResetToken, string NewPassword, string ConfirmPassword);

public record ResetPasswordCommand : IRequest<Result>
{
    public string Email { get; init; } = string.Empty;
    public string ResetToken { get; init; } = string.Empty;
    public string NewPassword { get; init; } = string.Empty;
    public string ConfirmPassword { get; init; } = string.Empty;
}

public class ResetPasswordCommandHandler(IApplicationDbContext context) : IRequestHandler<ResetPasswordCommand, Result>
{
    public async Task<Result> Handle(ResetPasswordCommand request, CancellationToken ct)
    {
        var error = UserAccounts.CheckNewPassword(request.NewPassword, request.ConfirmPassword);
        if (error != null) return Result.Invalid(new ValidationError("NewPassword", error));
        var address = (request.Email ?? string.Empty).Trim().ToLower();
        var user = await context.Users.FirstOrDefaultAsync(u => u.Email.ToLower() == address, ct);
        if (user is null || string.IsNullOrEmpty(request.ResetToken) || user.PasswordSetupToken != request.ResetToken
            || user.PasswordSetupTokenExpiresAt < DateTime.UtcNow)
            return Result.Error("Invalid or expired reset token.");
        UserAccounts.SetPassword(user, request.NewPassword);
        await context.SaveChangesAsync(ct);
        return Result.Success();
    }
}
