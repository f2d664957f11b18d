/*
 * Exposes user administration over HTTP. Each action is built into a MediatR command or query, and
 * the result is mapped back through the base controller's Error, Ok or FromResult helpers. The
 * endpoints fall into three groups: AdminUser create, update, status toggle, delete and manager
 * assignment; the caller's own session and password lifecycle; and legacy User create, read,
 * delete and module removal. Route values or small request records are copied into commands here.
 * A fixed TargetUserType string lets one DeleteUserCommand serve both AdminUser and legacy User
 * deletes. This controller checks nothing beyond a valid token, and the password endpoints accept
 * anonymous callers.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MeldaLix.Admin.Application.Users.Commands.AssignNewUserManager;
using MeldaLix.Admin.Application.Users.Commands.CreateAdminUser;
using MeldaLix.Admin.Application.Users.Commands.DeleteUser;
using MeldaLix.Admin.Application.Users.Commands.RemoveUserFromOrgModule;
using MeldaLix.Admin.Application.Users.Commands.ToggleUserStatus;
using MeldaLix.Admin.Application.Users.Commands.UpdateUser;
using MeldaLix.Application.Users.Commands.ForceLogoutUser;
using MeldaLix.Application.Users.Commands.ForgotPassword;
using MeldaLix.Application.Users.Commands.ResetPassword;
using MeldaLix.Application.Users.Commands.SetInitialPassword;
using MeldaLix.Admin.Application.Users.Queries.GetUserById;
using MeldaLix.Application.Users.Queries;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Aggregate endpoint for working with `UserProfile` - the v3 user container.
///
/// Architecture notes
/// ─────────────────
/// The legacy CRUD endpoints (createUser, updateUser, getUserById, getAllUsers,
/// deleteUser) target the legacy `Users` table and are kept for backwards-
/// compatibility during the migration.
///
/// The endpoints inside the marker region target `UserProfile`, which is the
/// user container in the target architecture. ModuleAccess and Profile rows all
/// FK to UserProfile.Id. New code paths read/write here.
///
/// As the rest of the system migrates, the legacy endpoints can be retired.
/// </summary>
public partial class UsersController
{
    // ════════════════════════════════════════════════════════════════════════
    //  ADMIN_USER CREATE
    // ════════════════════════════════════════════════════════════════════════

    /// <summary>
    /// Creates a new AdminUser within the authenticated caller's Organization.
    ///
    /// Auth scope: caller must be Admin or Support (platform INTERNAL portal).
    /// Authorization enforced in the handler — endpoint itself only requires
    /// a valid JWT.
    ///
    /// Org scope is always forced to the caller's JWT OrgId. There is no
    /// cross-org creation path: even a SuperAdmin in one org cannot create
    /// an AdminUser in a different org via this endpoint.
    ///
    /// AdminUsers do NOT receive a Profile row at creation.
    /// AdminUserModuleAccess and AdminUserPermission rows are created
    /// per the request.
    ///
    /// Audit trail: WasTemporary, OriginalAdminUserTypeId, AssignmentReason,
    /// and AssignedByUserId are always stamped by the handler.
    /// </summary>
    [HttpPost("new-admin-users")]
    [Authorize]
    public async Task<IActionResult> CreateAdminUser(
        [FromBody] CreateAdminUserCommand command,
        CancellationToken ct)
    {
        // Most endpoints in this controller follow this pattern: Error on failure, only
        // result.Value on success. GetCurrentUser, DeleteUser and RemoveModuleAccess hand the
        // whole result to FromResult instead.
        var result = await _mediator.Send(command, ct);
        if (!result.IsSuccess) return Error(result.Errors);
        return Ok(result.Value);
    }

    // ════════════════════════════════════════════════════════════════════════
    //  ADMIN_USER UPDATE
    // ════════════════════════════════════════════════════════════════════════

    /// <summary>
    /// Partial-update endpoint for AdminUser identity fields.
    ///
    /// All fields except AdminUserId are optional — only supplied fields are
    /// touched. Type changes require a non-blank AssignmentReason (unlike
    /// CreateAdminUser where it's fully optional — the reason is required
    /// here because it's the audit trail for type changes).
    ///
    /// When Type changes, the corresponding SecurityGroupId / RoleId FK is
    /// automatically nulled to prevent cross-type mismatches. Re-assignment
    /// to a new theme (different SG or Role) must be done in a subsequent PUT
    /// once the type change has been confirmed.
    ///
    /// Cross-org move: pass OrganizationId to move the user to a different
    /// Org. Handler validates the target Org exists and is not deleted.
    ///
    /// Authorization: Admin or Support (platform-side actors only — partner
    /// edits go through a future portal-driven endpoint).
    /// </summary>
    [HttpPut("admin-users")]
    [Authorize]
    public async Task<IActionResult> UpdateAdminUser(
        [FromBody] UpdateAdminUserCommand command,
        CancellationToken ct)
    {
        // The route has no id segment, so the target is identified only by AdminUserId inside the
        // body.
        var result = await _mediator.Send(command, ct);
        if (!result.IsSuccess) return Error(result.Errors);
        return Ok(result.Value);
    }

    // ════════════════════════════════════════════════════════════════════════
    //  ADMIN_USER TOGGLE STATUS
    // ════════════════════════════════════════════════════════════════════════

    /// <summary>
    /// Toggles an AdminUser's status between ACTIVE and SUSPENDED using a
    /// trigger-basedody — no raw SQL, no status parameter required.
    ///
    /// Request body:
    ///   { "adminUserId": 42 }   — optional "status" is accepted but ignored;
    ///                             the handler always derives the correct new
    ///                             status from the current state (flip).
    ///
    /// Response (200 OK):
    /// {
    ///   "sp": "toggleAdminUserStatus",
    ///   "data": [{ "message": "updated", "adminUserId": 42,
    ///              "status": 2, "statusLabel": "SUSPENDED" }]
    /// }
    ///
    /// Legacy SP body reference (for historical reference only — not used at
    /// runtime): SELECT calls <c>[usp_Talrafen_ToggleAdminUserStatus] @AdminUserId</c>
    ///          and SELECT message, NewStatus, NewStatusLabel FROM [AdminUser] WHERE ...
    ///
    /// All state logic is in the handler layer; the endpoint is a thin HTTP wrapper.
    /// </summary>
    [HttpPut("admin-users/toggle-status")]
    [Authorize]
    public async Task<IActionResult> ToggleAdminUserStatus(
        [FromBody] ToggleUserStatusCommand command,
        CancellationToken ct)
    {
        // The body binds directly to ToggleUserStatusCommand. No status is computed or compared at
        // this layer, so whatever the client sends for it has no effect here.
        var result = await _mediator.Send(command, ct);
        if (!result.IsSuccess) return Error(result.Errors);
        return Ok(result.Value);
    }

    // ════════════════════════════════════════════════════════════════════════
    //  DELETE ADMIN_USER
    // ════════════════════════════════════════════════════════════════════════

    [HttpDelete("admin-users/{id:int}")]
    [Authorize]
    public async Task<IActionResult> DeleteAdminUser([FromRoute] int id, CancellationToken ct)
    {
        // Shares DeleteUserCommand with the legacy DeleteUser endpoint. The literal "AdminUser" is
        // the only thing that tells the handler which kind of record the id names, so
        // admin-users/42 and users/42 can refer to different accounts.
        var command = new DeleteUserCommand { UserId = id, TargetUserType = "AdminUser" };
        var result = await _mediator.Send(command, ct);
        if (!result.IsSuccess) return Error(result.Errors);
        return Ok(result.Value);
    }

    // ════════════════════════════════════════════════════════════════════════
    //  ASSIGN A NEW MANAGER
    // ════════════════════════════════════════════════════════════════════════

    [HttpPut("{id:int}/manager")]
    [Authorize]
    public async Task<IActionResult> AssignNewUserManager([FromRoute] int id, CancellationToken ct)
    {
        // Only the route id and the fixed "AdminUser" type are sent. The request supplies no
        // manager id, so the handler decides which manager is assigned.
        var command = new AssignNewUserManagerCommand { UserId = id, TargetUserType = "AdminUser" };
        var result = await _mediator.Send(command, ct);
        if (!result.IsSuccess) return Error(result.Errors);
        return Ok(result.Value);
    }

    // ════════════════════════════════════════════════════════════════════════
    //  USER AUTH LIFECYCLE & SESSIONS
    // ════════════════════════════════════════════════════════════════════════

    /// <summary>Returns the authenticated user's profile using dynamic context mapping.</summary>
    [HttpGet("me")]
    [Authorize]
    public async Task<IActionResult> GetCurrentUser(CancellationToken ct)
    {
        // The id comes from the authenticated caller rather than the route, so this always returns
        // the caller's own context.
        int userId = GetUserId();
        var result = await _mediator.Send(new GetUserContextQuery { UserId = userId }, ct);
        return FromResult(result);
    }

    /// <summary>Forces logout — invalidates all sessions by revoking refresh token</summary>
    [Authorize]
    [HttpPost("force-logout")]
    public async Task<IActionResult> ForceLogout(CancellationToken ct)
    {
        // Acts only on the caller's own account. There is no route id, so another user cannot be
        // targeted from here.
        int userId = GetUserId();
        var result = await _mediator.Send(new ForceLogoutUserCommand { UserId = userId }, ct);
        if (!result.IsSuccess) return Error(result.Errors);

        // Clear cookies since access is immediately killed
        HttpContext.Response.Cookies.Delete("accessToken");
        // Cookies are cleared only after revocation succeeds, in the same order as Logout in the
        // auth controller. On failure the error is returned and the cookies are left untouched.
        HttpContext.Response.Cookies.Delete("refreshToken");

        return Ok("User session forcefully revoked.");
    }

    /// <summary>Initiates the forgot password process, generating and emailing a reset token.</summary>
    [AllowAnonymous]
    [HttpPost("forgot-password")]
    public async Task<IActionResult> ForgotPassword([FromBody] ForgotPasswordCommand command, CancellationToken ct)
    {
        var result = await _mediator.Send(command, ct);
        if (!result.IsSuccess) return Error(result.Errors);
        // The same success text is returned for any successful result, and it is worded to be true
        // whether or not a matching account exists.
        return Ok("If the account exists, a reset token has been generated and emailed.");
    }

    /// <summary>Resets the user's password securely using the provided token matching the SP interface strings.</summary>
    [AllowAnonymous]
    [HttpPost("reset-password")]
    public async Task<IActionResult> ResetPassword([FromBody] ResetPasswordRequest request, CancellationToken ct)
    {
        // Email, token and both passwords are forwarded unchanged. This endpoint does no checks of
        // its own before the handler runs.
        var command = new ResetPasswordCommand { Email = request.Email, ResetToken = request.ResetToken, NewPassword = request.NewPassword, ConfirmPassword = request.ConfirmPassword };
        var result = await _mediator.Send(command, ct);
        if (!result.IsSuccess) return Error(result.Errors);
        return Ok("Password successfully reset.");
    }

    // ════════════════════════════════════════════════════════════════════════
    //  LEGACY USERS — CRUD ADMINISTRATION
    // ════════════════════════════════════════════════════════════════════════

    /// <summary>Retrieves legacy User credentials filtering by organization dynamically</summary>
    [HttpGet("users/{id:int}")]
    [Authorize]
    public async Task<IActionResult> GetUserById([FromRoute] int id, CancellationToken ct)
    {
        // Only the route id is supplied. Any organization filtering happens in the query handler,
        // not here.
        var result = await _mediator.Send(new GetUserByIdQuery { UserId = id }, ct);
        if (!result.IsSuccess) return Error(result.Errors);
        return Ok(result.Value);
    }

    /// <summary>Performs a soft-delete of the user account using generic multi-channel inputs</summary>
    [HttpDelete("users/{id:int}")]
    [Authorize]
    public async Task<IActionResult> DeleteUser([FromRoute] int id, CancellationToken ct)
    {
        // Uses the same command as DeleteAdminUser but with TargetUserType "User". The outcome
        // goes through FromResult rather than an explicit Error/Ok split.
        var command = new DeleteUserCommand { UserId = id, TargetUserType = "User" };
        var result = await _mediator.Send(command, ct);
        return FromResult(result);
    }

    /// <summary>Removes module entitlement mapping from legacy UserModuleAccess table</summary>
    [HttpDelete("users/{userId:int}/modules/{moduleId:int}")]
    [Authorize]
    public async Task<IActionResult> RemoveModuleAccess([FromRoute] int userId, [FromRoute] int moduleId, CancellationToken ct)
    {
        // Both ids come from the route and no body is read. The handler receives exactly this
        // pair.
        var command = new RemoveUserFromUserModuleCommand { UserId = userId, ModuleId = moduleId };
        var result = await _mediator.Send(command, ct);
        return FromResult(result);
    }
}

// ── Request models ────────────────────────────────────────────────────────────

/// <summary>Request body for initial setup password track</summary>
public record SetInitialPasswordRequest(string Token, string NewPassword, string ConfirmPassword);


/// <summary>Request body for creating a legacy User account</summary>
public record CreateUserRequest(
    string UserName,
    string Email,
    string? Password = null,
    Guid? OrganizationId = null,
    Guid? RoleId = null,
    List<Guid>? ModuleIds = null,
    UserStatus? Status = null);
