/*
 * Passes the given user id straight to the authentication service's logout and returns its result;
 * the handler itself makes no checks.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Admin.Application.Auth.Commands;

/// <summary>Revokes the user's refresh token.</summary>
public record LogoutCommand : IRequest<Result>
{
    public Guid UserId { get; init; }
}

public class LogoutCommandHandler(IAuthenticationService auth) : IRequestHandler<LogoutCommand, Result>
{
    public Task<Result> Handle(LogoutCommand request, CancellationToken cancellationToken) =>
        auth.LogoutAsync(request.UserId, cancellationToken);
}
