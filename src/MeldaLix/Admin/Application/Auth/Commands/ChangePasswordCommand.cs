/*
 * Checks the caller's identity and the optional confirmation, then hands the change to the
 * authentication service and returns its result unchanged.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Admin.Application.Auth.Commands;

/// <summary>Changes the signed-in caller's password after checking the current one.</summary>
public record ChangePasswordCommand : IRequest<Result>
{
    public string CurrentPassword { get; init; } = string.Empty;
    public string NewPassword { get; init; } = string.Empty;
    /// <summary>
    /// Optional: when null the match check is skipped; when given it must equal NewPassword
    /// exactly, case included.
    /// </summary>
    public string? ConfirmPassword { get; init; }
}

public class ChangePasswordCommandHandler(IAuthenticationService auth, IUser currentUser) : IRequestHandler<ChangePasswordCommand, Result>
{
    public Task<Result> Handle(ChangePasswordCommand request, CancellationToken cancellationToken)
    {
        // A caller id that does not parse as a GUID ends as Unauthorized before any password is
        // looked at.
        if (!Guid.TryParse(currentUser.Id, out var userId))
            return Task.FromResult(Result.Unauthorized());
        if (request.ConfirmPassword is not null && request.ConfirmPassword != request.NewPassword)
            return Task.FromResult(Result.Invalid(new ValidationError("The passwords do not match.")));
        return auth.ChangePasswordAsync(userId, request.CurrentPassword, request.NewPassword, cancellationToken);
    }
}
