/*
 * Serves HTTP endpoints that read and replace a role's permissions for authenticated callers.
 * Reads go through a mediator query keyed by role id. The "me" route first looks up the caller's
 * role in the users table and then reuses that same query. The update route turns request items
 * into command items and sends one command for the whole role. Mediator failures become 404 when
 * the status is NotFound and 400 otherwise, except in the "me" route, which answers with an empty
 * list.
 */
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Permissions.Queries.GetPermissionsByRoleId;
using MeldaLix.Domain.Entities;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Permissions API: Get modules/actions by role, and update role permissions.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class PermissionsController : ControllerBase
{
    private readonly ISender _sender;
    private readonly IUser _currentUser;
    private readonly IApplicationDbContext _context;
    private readonly ILogger<PermissionsController> _logger;

    public PermissionsController(ISender sender, IUser currentUser, IApplicationDbContext context, ILogger<PermissionsController> logger)
    {
        _sender = sender;
        _currentUser = currentUser;
        _context = context;
        _logger = logger;
    }

    /// <summary>
    /// Gets the current user's permissions. Always returns 200 with a list; empty list when user has no role or no permissions (e.g. new user not yet assigned). Returns 500 only on unexpected server error.
    /// </summary>
    [HttpGet("me")]
    [ProducesResponseType(typeof(List<PermissionDto>), 200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(500)]
    public async Task<ActionResult<List<PermissionDto>>> GetMyPermissions(CancellationToken cancellationToken)
    {
        try
        {
            // A missing id or one that is not a GUID is treated as unauthenticated, so the users
            // table is never queried with an unparsable id.
            if (string.IsNullOrEmpty(_currentUser.Id) || !Guid.TryParse(_currentUser.Id, out var userId))
                return ControllerResponseHelpers.UnauthorizedWithDetail("User not authenticated.");

            // IgnoreQueryFilters lets this lookup see the user row even where global filters would
            // hide it. FirstOrDefaultAsync yields null both when the user has no role and when no
            // user row matches, so both cases return an empty list.
            var roleId = await _context.Users
                .AsNoTracking()
                .IgnoreQueryFilters()
                .Where(u => u.Id == userId)
                .Select(u => u.RoleId)
                .FirstOrDefaultAsync(cancellationToken);

            if (roleId == null)
                return Ok(new List<PermissionDto>());

            var result = await _sender.Send(new GetPermissionsByRoleIdQuery(roleId.Value), cancellationToken);
            // Any failed result, including a role that is not found, is reported to the caller as
            // an empty list rather than as an error.
            if (result.IsSuccess)
                return Ok(result.Value);
            return Ok(new List<PermissionDto>());
        }
        catch (Exception ex)
        {
            // The raw id string is logged, so the log entry still identifies the caller even when
            // that string was not a valid GUID.
            _logger.LogError(ex, "GetMyPermissions failed for user {UserId}", _currentUser.Id);
            return ControllerResponseHelpers.InternalServerErrorWithDetail("Failed to load permissions. Please try again.");
        }
    }

    /// <summary>
    /// Gets permissions for the specified role.
    /// </summary>
    [HttpGet("role/{roleId:guid}")]
    [ProducesResponseType(typeof(List<PermissionDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<List<PermissionDto>>> GetByRoleId(Guid roleId, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetPermissionsByRoleIdQuery(roleId), cancellationToken);
        if (result.IsSuccess)
            return Ok(result.Value);
        // Only the NotFound status maps to 404; every other failure status becomes a generic 400
        // without details.
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Role not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    /// <summary>
    /// Updates all permissions for a role (bulk upsert per ModuleId).
    /// </summary>
    [HttpPut("role/{roleId:guid}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> UpdateByRoleId(Guid roleId, [FromBody] UpdateRolePermissionsRequest request, CancellationToken cancellationToken)
    {
        // A null Permissions list becomes an empty command list instead of failing. Each item with
        // no VisibilityLevel is given "Team".
        var permissions = request.Permissions?.Select(p => new Application.Roles.Commands.UpdateRolePermissions.PermissionItemDto(
            p.ModuleId, p.CanView, p.CanCreate, p.CanUpdate, p.CanDelete, p.VisibilityLevel ?? "Team")).ToList()
            ?? new List<Application.Roles.Commands.UpdateRolePermissions.PermissionItemDto>();
        var result = await _sender.Send(new Application.Roles.Commands.UpdateRolePermissions.UpdateRolePermissionsCommand(roleId, permissions), cancellationToken);
        if (result.IsSuccess)
        {
            // The success message is stored in HttpContext.Items under this key, and the Ok()
            // result itself carries no body.
            HttpContext.Items["ApiResponse.Message"] = "Permissions updated successfully.";
            return Ok();
        }
        // Unlike GetByRoleId, failures other than NotFound return the command's validation errors
        // as the 400 body.
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Role not found.")
            : BadRequest(result.ValidationErrors);
    }
}
