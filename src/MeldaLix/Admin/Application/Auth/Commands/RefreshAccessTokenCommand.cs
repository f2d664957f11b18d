/*
 * Wraps the two tokens into a RefreshTokenRequest and lets the authentication service rotate them,
 * returning the new pair or an error.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Admin.Application.Auth.Commands;

/// <summary>Rotates both tokens; the refresh token must be the user's current one.</summary>
public record RefreshAccessTokenCommand : IRequest<Result<TokenResponse>>
{
    public string AccessToken { get; init; } = string.Empty;
    public string RefreshToken { get; init; } = string.Empty;
}

public class RefreshAccessTokenCommandHandler(IAuthenticationService auth) : IRequestHandler<RefreshAccessTokenCommand, Result<TokenResponse>>
{
    public Task<Result<TokenResponse>> Handle(RefreshAccessTokenCommand request, CancellationToken cancellationToken) =>
        auth.RefreshTokenAsync(new RefreshTokenRequest(request.RefreshToken, request.AccessToken), cancellationToken);
}
