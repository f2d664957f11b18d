/*
 * Cookie-login command whose handler passes the email and password straight to the authentication
 * service.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Application.Auth.Commands.Login;

/// <summary>Cookie login of AuthController: the same sign-in as api/Auth/authenticate.</summary>
public record LoginCommand : IRequest<Result<TokenResponse>>
{
    public string Email { get; init; } = string.Empty;
    public string Password { get; init; } = string.Empty;
}

public class LoginCommandHandler(IAuthenticationService auth) : IRequestHandler<LoginCommand, Result<TokenResponse>>
{
    /// <summary>
    /// The handler does no checks of its own, so success or failure is whatever Result the
    /// authentication service returns.
    /// </summary>
    public Task<Result<TokenResponse>> Handle(LoginCommand request, CancellationToken cancellationToken) =>
        auth.AuthenticateAsync(new LoginRequest(request.Email, request.Password), cancellationToken);
}
