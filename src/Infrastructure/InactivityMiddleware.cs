/*
 * Enforces a per-user inactivity timeout. For authenticated requests whose NameIdentifier claim
 * parses as a Guid, it looks up the timeout and asks the last-access service to check and record
 * this access, then either continues the pipeline or ends the request with 401.
 */
using System.Security.Claims;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Api.Infrastructure;

public class InactivityMiddleware
{
    private readonly RequestDelegate _next;

    public InactivityMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context, ISessionSettingsService sessionSettings, IUserLastAccessService userLastAccessService)
    {
        var userIdClaim = context.User?.FindFirstValue(ClaimTypes.NameIdentifier);
        if (string.IsNullOrEmpty(userIdClaim) || !Guid.TryParse(userIdClaim, out var userId))
        {
            await _next(context);
            return;
        }

        var timeoutMinutes = await sessionSettings.GetInactivityTimeoutMinutesAsync(userId, context.RequestAborted);
        // A timeout of zero or less turns the check off, and the last access is then not updated.
        if (timeoutMinutes <= 0)
        {
            await _next(context);
            return;
        }

        var result = await userLastAccessService.CheckAndUpdateLastAccessAsync(userId, timeoutMinutes, context.RequestAborted);

        // _next is skipped here, so later middleware and the endpoint do not run.
        if (result == InactivityCheckResult.SessionInvalid)
        {
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            await context.Response.WriteAsJsonAsync(new { Message = "Session expired due to inactivity." }, context.RequestAborted);
            return;
        }

        await _next(context);
    }
}
