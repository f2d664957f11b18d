/*
 * Sets a first password from the setup mail's token. The new password and its confirmation are
 * checked before any lookup. The user is then found by an exact token match whose expiry is still
 * in the future, and an empty token skips the query entirely. SetPassword stores the password and
 * the change is saved.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Users.Commands.SetInitialPassword;

/// <summary>Sets a password with the token of the first-password mail; NotFound for an unknown or expired token.</summary>
public record SetInitialPasswordCommand(string Token, string NewPassword, string ConfirmPassword) : IRequest<Result>;

public class SetInitialPasswordCommandHandler(IApplicationDbContext context) : IRequestHandler<SetInitialPasswordCommand, Result>
{
    public async Task<Result> Handle(SetInitialPasswordCommand request, CancellationToken ct)
    {
        var error = UserAccounts.CheckNewPassword(request.NewPassword, request.ConfirmPassword);
        if (error != null) return Result.Invalid(new ValidationError("NewPassword", error));
        var user = string.IsNullOrEmpty(request.Token) ? null : await context.Users.FirstOrDefaultAsync(
            u => u.PasswordSetupToken == request.Token && u.PasswordSetupTokenExpiresAt > DateTime.UtcNow, ct);
        if (user is null) return Result.NotFound();
        UserAccounts.SetPassword(user, request.NewPassword);
        await context.SaveChangesAsync(ct);
        return Result.Success();
    }
}
