/*
 * Exposes authenticated HTTP endpoints for an organization's security settings, its security user
 * list and per-user MFA administration. The settings and user-list actions first resolve the
 * current organization id and stop with the forbid helper's response when there is none, then send
 * a MediatR query or command through ISender. The MFA actions skip the organization lookup and
 * call the authenticator service directly, passing the acting user's id and an optional reason.
 * Failed results are mapped to 400 or 404 responses, and successful writes put a message in
 * HttpContext.Items before returning 200.
 */
using Ardalis.Result;
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.SecurityAccess.Commands.UpdateSecuritySettings;
using MeldaLix.Application.SecurityAccess.Queries.GetSecuritySettings;
using MeldaLix.Application.SecurityAccess.Queries.GetSecurityUsers;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// [Authorize] on the class applies to every action, so each endpoint needs an authenticated
/// caller, and the [controller] token makes the base route api/SecurityAccess.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class SecurityAccessController : ControllerBase
{
    /// <summary>
    /// Dispatches the settings and user-list queries and the settings command to their MediatR
    /// handlers.
    /// </summary>
    private readonly ISender _sender;
    /// <summary>
    /// Supplies the caller's organization id or null, which GetSettings, UpdateSettings and
    /// GetUsers check before sending anything.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _orgProvider;
    private readonly IAuthenticatorService _authenticatorService;
    /// <summary>
    /// Resolves the acting user whose id is recorded as performedById on MFA actions; when no user
    /// is resolved, a null id is passed on instead.
    /// </summary>
    private readonly ICurrentUserContextService _currentUserContext;

    public SecurityAccessController(
        ISender sender,
        ICurrentOrganizationIdProvider orgProvider,
        IAuthenticatorService authenticatorService,
        ICurrentUserContextService currentUserContext)
    {
        _sender = sender;
        _orgProvider = orgProvider;
        _authenticatorService = authenticatorService;
        _currentUserContext = currentUserContext;
    }

    // ─── Settings ─────────────────────────────────────────────────────────────

    [HttpGet("settings")]
    [ProducesResponseType(typeof(SecuritySettingsDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    public async Task<ActionResult<SecuritySettingsDto>> GetSettings(
        CancellationToken cancellationToken)
    {
        // A null id means there is no organization context, so the request ends here before any
        // query is built.
        var orgId = await _orgProvider.GetCurrentOrganizationIdAsync(cancellationToken);
        if (orgId is null)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

        var result = await _sender.Send(new GetSecuritySettingsQuery(orgId.Value), cancellationToken);
        return Ok(result.Value);
    }

    [HttpPut("settings")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    public async Task<IActionResult> UpdateSettings(
        [FromBody] UpdateSecuritySettingsRequest request,
        CancellationToken cancellationToken)
    {
        var orgId = await _orgProvider.GetCurrentOrganizationIdAsync(cancellationToken);
        if (orgId is null)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

        // MfaFrequency is optional in the body: a null value becomes "OnceEvery24Hours" before the
        // command is built, while the other request fields pass through unchanged.
        var result = await _sender.Send(
            new UpdateSecuritySettingsCommand(
                orgId.Value,
                request.MfaRequiredForAllUsers,
                request.MfaFrequency ?? "OnceEvery24Hours",
                request.InactivityTimeoutMinutes,
                request.DailySessionResetEnabled),
            cancellationToken);

        // Every failure, whatever its status, becomes a 400 carrying the result's
        // ValidationErrors.
        if (!result.IsSuccess)
            return BadRequest(result.ValidationErrors);

        // HttpContext.Items lives only for the current request; the response itself is a 200 with
        // no body.
        HttpContext.Items["ApiResponse.Message"] = "Security settings updated successfully.";
        return Ok();
    }

    // ─── User Security List ────────────────────────────────────────────────────

    [HttpGet("users")]
    [ProducesResponseType(typeof(List<SecurityUserDto>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    public async Task<ActionResult<List<SecurityUserDto>>> GetUsers(
        [FromQuery] string? search,
        CancellationToken cancellationToken)
    {
        var orgId = await _orgProvider.GetCurrentOrganizationIdAsync(cancellationToken);
        if (orgId is null)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

        // search may be null and is passed unchanged; any filtering it causes happens in the query
        // handler.
        var result = await _sender.Send(new GetSecurityUsersQuery(orgId.Value, search), cancellationToken);
        return Ok(result.Value);
    }

    // ─── MFA Management ───────────────────────────────────────────────────────

    /// <summary>Enables MFA for a specific user (adds to enforcement list).</summary>
    [HttpPost("users/{userId:guid}/enable-mfa")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> EnableUserMfa(
        Guid userId,
        [FromBody] MfaActionRequest body,
        CancellationToken cancellationToken)
    {
        // The target user is identified by the route userId alone, and the {userId:guid}
        // constraint means a non-GUID segment never reaches this action.
        var currentUser = await _currentUserContext.GetCurrentUserAsync(cancellationToken);
        // body?.Reason tolerates a missing body, so the reason reaches the service as null;
        // required: true is the only argument that differs from DisableUserMfa.
        var result = await _authenticatorService.SetAdminMfaEnforcementAsync(
            userId, required: true,
            performedById: currentUser?.UserId,
            reason: body?.Reason,
            cancellationToken: cancellationToken);

        // NotFound maps to a 404 with a fixed message; any other failure status returns 400 with
        // the result's Errors.
        if (!result.IsSuccess)
            return result.Status == ResultStatus.NotFound
                ? ControllerResponseHelpers.NotFoundWithDetail("User not found.")
                : BadRequest(result.Errors);

        HttpContext.Items["ApiResponse.Message"] = "MFA enabled for user.";
        return Ok();
    }

    /// <summary>Disables MFA for a specific user (removes from enforcement list).</summary>
    [HttpPost("users/{userId:guid}/disable-mfa")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DisableUserMfa(
        Guid userId,
        [FromBody] MfaActionRequest body,
        CancellationToken cancellationToken)
    {
        var currentUser = await _currentUserContext.GetCurrentUserAsync(cancellationToken);
        var result = await _authenticatorService.SetAdminMfaEnforcementAsync(
            userId, required: false,
            performedById: currentUser?.UserId,
            reason: body?.Reason,
            cancellationToken: cancellationToken);

        // Same failure mapping as EnableUserMfa, so a missing user gives 404 and other failures
        // give 400.
        if (!result.IsSuccess)
            return result.Status == ResultStatus.NotFound
                ? ControllerResponseHelpers.NotFoundWithDetail("User not found.")
                : BadRequest(result.Errors);

        HttpContext.Items["ApiResponse.Message"] = "MFA disabled for user.";
        return Ok();
    }

    /// <summary>Generates a one-time Reset MFA Passkey for a user.</summary>
    [HttpPost("users/{userId:guid}/reset-passkey")]
    [ProducesResponseType(typeof(GenerateResetPasskeyResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GenerateResetPasskey(
        Guid userId,
        [FromBody] MfaActionRequest body,
        CancellationToken cancellationToken)
    {
        var currentUser = await _currentUserContext.GetCurrentUserAsync(cancellationToken);
        var result = await _authenticatorService.GenerateResetPasskeyAsync(
            userId, currentUser?.UserId, body?.Reason, cancellationToken);

        if (!result.IsSuccess)
            return result.Status == ResultStatus.NotFound
                ? ControllerResponseHelpers.NotFoundWithDetail("User not found.")
                : BadRequest(result.Errors);

        HttpContext.Items["ApiResponse.Message"] = "Reset passkey generated.";
        // Unlike the enforcement actions, this one returns the service's result Value in the 200
        // body.
        return Ok(result.Value);
    }

    // ─── MFA Audit Logs ───────────────────────────────────────────────────────

    [HttpGet("users/{userId:guid}/mfa-logs")]
    [ProducesResponseType(typeof(List<MfaAuditLogEntry>), StatusCodes.Status200OK)]
    public async Task<ActionResult<List<MfaAuditLogEntry>>> GetMfaLogs(
        Guid userId,
        CancellationToken cancellationToken)
    {
        // No organization or current-user lookup happens here; the logs are fetched by the route
        // userId and the Value is returned directly.
        var result = await _authenticatorService.GetMfaAuditLogsAsync(userId, cancellationToken);
        return Ok(result.Value);
    }
}
