/*
 * Handles sign-in, sign-out, token renewal and password change. Each request body or built command
 * goes to MediatR, and the outcome is shaped into an HTTP response. Login and refresh both write
 * the access and refresh tokens into HttpOnly, Secure, SameSite=Strict cookies on path "/", so the
 * browser sends them back on its own. The access cookie expires at the handler's ExpiresAt, and
 * the refresh cookie expires RefreshTokenExpiryDays from now. Refresh needs both cookies to be
 * present, and logout revokes through the handler before it deletes the cookies.
 */
using MeldaLix.Admin.Application.Auth.Commands;
using MeldaLix.Admin.Domain.Enums;
using MeldaLix.Application.Auth.Commands.Login;
using MeldaLix.Infrastructure.Identity;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System.Security.Claims;

namespace MeldaLix.Api.Controllers;

public partial class AuthController
{
    /// <summary>
    /// Bound once from IOptions in the constructor. Only RefreshTokenExpiryDays is read, to set the
    /// refresh cookie's lifetime.
    /// </summary>
    private readonly JwtOptions _jwt;

    /// <summary>Login — returns accessToken + refreshToken in HttpOnly cookies + user info</summary>
    [AllowAnonymous] // ✅ skip JWT auth — that's the whole point of login
    [HttpPost("login")]
    public async Task<IActionResult> Login([FromBody] LoginCommand command, CancellationToken ct)
    {
        var result = await _mediator.Send(command, ct);

        if (!result.IsSuccess)
            return Error(result.Errors);

        // These are shared base settings. Each cookie below copies them with the CookieOptions
        // copy constructor and adds its own Expires, so the base instance is never changed.
        var cookieOptions = new CookieOptions
        {
            HttpOnly = true,
            SameSite = SameSiteMode.Strict,
            Secure = true,
            IsEssential = true,
            Path = "/"
        };

        DateTimeOffset accessExpiry = result.Value.ExpiresAt;
        // The refresh expiry is computed here rather than taken from the handler result. With
        // RefreshTokenExpiryDays = 7, a login at 12:00 UTC gives a cookie that lasts until 12:00
        // UTC seven days later.
        DateTimeOffset refreshExpiry = DateTimeOffset.UtcNow.AddDays(_jwt.RefreshTokenExpiryDays);

        HttpContext.Response.Cookies.Append("accessToken", result.Value.AccessToken,
            new CookieOptions(cookieOptions) { Expires = accessExpiry });

        HttpContext.Response.Cookies.Append("refreshToken", result.Value.RefreshToken,
            new CookieOptions(cookieOptions) { Expires = refreshExpiry });

        // The whole Result wrapper is returned, not just result.Value as in RefreshAccessToken.
        return Ok(result);
    }

    /// <summary>Logout — invalidates refresh token in DB, clears cookies</summary>
    [Authorize]
    [HttpPost("logout")]
    public async Task<IActionResult> Logout(CancellationToken ct)
    {
        if (!Guid.TryParse(_currentUser.Id, out var userId))
            return Unauthorized("User not authenticated.");

        // Revocation runs before the cookies are cleared. If the handler fails, the cookies stay
        // in place and the error is returned.
        var result = await _mediator.Send(new LogoutCommand { UserId = userId }, ct);

        if (!result.IsSuccess)
            return Error(result.Errors);

        HttpContext.Response.Cookies.Delete("accessToken");
        HttpContext.Response.Cookies.Delete("refreshToken");

        return Ok("Logged out successfully.");
    }

    /// <summary>Refresh — returns new accessToken + refreshToken in HttpOnly cookies</summary>
    [AllowAnonymous]
    [HttpPost("refresh")]
    public async Task<IActionResult> RefreshAccessToken(CancellationToken ct)
    {
        // This endpoint is anonymous, so both tokens are read from the cookies set at login, not
        // from the body or an Authorization header.
        var accessToken = HttpContext.Request.Cookies["accessToken"];
        var refreshToken = HttpContext.Request.Cookies["refreshToken"];

        // Both cookies are required. A missing or whitespace-only value returns 401 without
        // calling the handler.
        if (string.IsNullOrWhiteSpace(accessToken) || string.IsNullOrWhiteSpace(refreshToken))
            return Unauthorized("Missing tokens. Please use the logout and login again.");

        var result = await _mediator.Send(
            new RefreshAccessTokenCommand { AccessToken = accessToken, RefreshToken = refreshToken }, ct);

        // Every handler failure becomes a 401 here, instead of the generic Error response used
        // elsewhere.
        if (!result.IsSuccess)
            return Unauthorized(result.Errors);

        var cookieOptions = new CookieOptions
        {
            HttpOnly = true,
            Secure = true,
            SameSite = SameSiteMode.Strict,
            Path = "/",
            IsEssential = true
        };

        // 3. Overwrite with new tokens
        DateTimeOffset newAccessExpiry = result.Value.ExpiresAt;
        DateTimeOffset newRefreshExpiry = DateTimeOffset.UtcNow.AddDays(_jwt.RefreshTokenExpiryDays);

        // Appending under the same names replaces the browser's existing cookies, which rotates
        // both tokens in one response.
        HttpContext.Response.Cookies.Append("accessToken", result.Value.AccessToken,
            new CookieOptions(cookieOptions) { Expires = newAccessExpiry });

        HttpContext.Response.Cookies.Append("refreshToken", result.Value.RefreshToken,
            new CookieOptions(cookieOptions) { Expires = newRefreshExpiry });
        return Ok(result.Value);
    }

    /// <summary>Change Password — validates current password, sets new one</summary>
    [Authorize]
    [HttpPatch("change-password")]
    public async Task<IActionResult> ChangePassword([FromBody] ChangePasswordCommand command, CancellationToken ct)
    {
        // The body binds directly to the command, and FromResult maps both success and failure to
        // the response.
        var result = await _mediator.Send(command, ct);
        return FromResult(result);
    }
}
