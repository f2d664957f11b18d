/*
 * Starts a password reset. A blank email is Invalid; otherwise the address is trimmed, lower-cased
 * and matched case-insensitively against the stored emails. An unknown address returns Success
 * without sending anything. A known one gets the link sent with true as the second argument, where
 * user creation passes false, and the user is then saved.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace MeldaLix.Application.Users.Commands.ForgotPassword;

/// <summary>Mails a reset token when the account exists; answers the same either way.</summary>
public record ForgotPasswordCommand(string Email) : IRequest<Result>;

public class ForgotPasswordCommandHandler(IApplicationDbContext context, IEmailSender email, IConfiguration configuration)
    : IRequestHandler<ForgotPasswordCommand, Result>
{
    public async Task<Result> Handle(ForgotPasswordCommand request, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(request.Email)) return Result.Invalid(new ValidationError("Email", "Email is required."));
        var address = request.Email.Trim().ToLower();
        var user = await context.Users.FirstOrDefaultAsync(u => u.Email.ToLower() == address, ct);
        if (user is null) return Result.Success();
        await UserAccounts.SendPasswordLinkAsync(user, true, email, configuration, ct);
        await context.SaveChangesAsync(ct);
        return Result.Success();
    }
}
