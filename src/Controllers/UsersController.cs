/*
 * Exposes HTTP endpoints that list, read, create, update and delete users, and that set an initial
 * password from an invite token. Each action turns its request into a MediatR query or command,
 * sends it through _sender, and maps the returned Ardalis result status to an HTTP response.
 * Success messages are not written into the response body; they are placed in HttpContext.Items
 * under "ApiResponse.Message". Every action requires an authenticated caller except
 * SetInitialPassword, which is marked AllowAnonymous. The list and create actions also read the
 * caller's id from IUser and the organization from ICurrentOrganizationIdProvider.
 */
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Users.Commands.CreateUser;
using MeldaLix.Application.Users.Commands.DeleteUser;
using MeldaLix.Application.Users.Commands.SetInitialPassword;
using MeldaLix.Application.Users.Commands.UpdateUser;
using MeldaLix.Application.Users.Queries.GetUserDetail;
using MeldaLix.Application.Users.Queries.GetUsers;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public partial class UsersController : BaseApiController
{
    /// <summary>
    /// Dispatcher used by every action here to send queries and commands.
    /// </summary>
    private readonly ISender _sender;
    private readonly IUser _currentUser;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    /// <summary>
    /// The IMediator goes to the base class, while the actions in this class send through the
    /// ISender field.
    /// </summary>
    public UsersController(ISender sender, IUser currentUser, ICurrentOrganizationIdProvider currentOrg, IMediator mediator)
        : base(mediator)
    {
        _sender = sender;
        _currentUser = currentUser;
        _currentOrg = currentOrg;
    }

    /// <summary>
    /// List users with optional filter, sort, and pagination. Supports global search (search/searchField) and multi-column filters
    /// (filterUserName, filterEmail, filterRoleName, filterModuleIds, filterMfaStatus, filterCreatedBy, filterCreatedFrom, filterCreatedTo).
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<UserListItemDto>), 200)]
    public async Task<ActionResult<PaginatedList<UserListItemDto>>> GetUsers(
        [FromQuery] UserStatus? status,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? searchFields,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterUserName,
        [FromQuery] string? filterEmail,
        [FromQuery] string? filterRoleName,
        [FromQuery] string? filterModuleIds,
        [FromQuery] bool? filterMfaStatus,
        [FromQuery] string? filterCreatedBy,
        [FromQuery] DateTime? filterCreatedFrom,
        [FromQuery] DateTime? filterCreatedTo,
        [FromQuery] Guid? OrganizationId,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // The organization id the query receives is whatever this resolution returns from the
        // supplied value and the current-organization provider, not the raw query-string value.
        OrganizationId = await this.ResolveOrganizationIdAsync(_currentOrg, OrganizationId, cancellationToken);

        // currentUserId stays null when the caller's id is empty or is not a Guid, and the query
        // still runs with null in that slot.
        Guid? currentUserId = null;
        if (!string.IsNullOrEmpty(_currentUser.Id) && Guid.TryParse(_currentUser.Id, out var guid))
            currentUserId = guid;

        // Omitted pageNumber and pageSize become 1 and 10. Supplied values are not range-checked
        // here, so pageSize=0 reaches the handler as 0.
        var result = await _sender.Send(
            new GetUsersQuery(status, search, searchField, searchFields, sortBy, sortOrder,
                filterUserName, filterEmail, filterRoleName, filterModuleIds, filterMfaStatus,
                filterCreatedBy, filterCreatedFrom, filterCreatedTo,
                OrganizationId, currentUserId, pageNumber ?? 1, pageSize ?? 10),
            cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Get a single user by id.
    /// </summary>
    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(UserDetailDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<UserDetailDto>> GetUser(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetUserDetailQuery(id), cancellationToken);
        // Any failure other than NotFound collapses into the same generic 400, whatever the
        // handler's reason was.
        if (result.IsSuccess)
            return Ok(result.Value);
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("User not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    /// <summary>
    /// Create a new user. If Password is provided, sets it; otherwise sends set-password email.
    /// </summary>
    [HttpPost]
    [HttpPost("users")]
    [ProducesResponseType(typeof(Guid), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<ActionResult<Guid>> CreateUser([FromBody] CreateUserRequest request, CancellationToken cancellationToken)
    {
        // The current organization is looked up only when the request omits OrganizationId. Status
        // defaults to Active when omitted.
        var orgId = request.OrganizationId ?? await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        var status = request.Status ?? UserStatus.Active;
        Guid? currentUserId = null;
        if (!string.IsNullOrEmpty(_currentUser.Id) && Guid.TryParse(_currentUser.Id, out var guid))
            currentUserId = guid;
        // UserName is passed with the null-forgiving operator and no null check is made here.
        // currentUserId is null when the caller's id is not a parseable Guid.
        var result = await _sender.Send(
            new CreateUserCommand(request.UserName!, request.Email, request.Password, orgId, request.RoleId, request.ModuleIds, status, currentUserId),
            cancellationToken);
        if (result.IsSuccess)
        {
            // The message depends only on whether Password is null or empty, which matches the
            // summary's rule that a missing password triggers the set-password email.
            var message = string.IsNullOrEmpty(request.Password)
                ? $"User '{request.UserName}' created. An email has been sent to {request.Email} to set their password."
                : $"User with user name '{request.UserName}' created successfully.";
            HttpContext.Items["ApiResponse.Message"] = message;
            var id = result.Value;
            // Returns 201 with a Location header built from the GetUser route and the new id. The
            // id itself is the response body.
            return CreatedAtAction(nameof(GetUser), new { id }, id);
        }
        // Conflict is checked before NotFound. Any other failure status falls through to a 400
        // carrying ValidationErrors.
        if (result.Status == Ardalis.Result.ResultStatus.Conflict)
            return Conflict(result.Errors);
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("User or role not found.");
        return BadRequest(result.ValidationErrors);
    }

    /// <summary>
    /// Update user (and optionally roles/modules). Optionally set a new password (admin).
    /// </summary>
    [HttpPut("{id:guid}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> UpdateUser(Guid id, [FromBody] UpdateUserRequest request, CancellationToken cancellationToken)
    {
        // Unlike CreateUser, no organization fallback or status default is applied here. The
        // request values, including nulls, go to the handler unchanged.
        var result = await _sender.Send(
            new UpdateUserCommand(id, request.UserName, request.Email, request.OrganizationId, request.RoleId, request.ModuleIds, request.Status, request.NewPassword),
            cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = $"User with user name '{request.UserName}' updated successfully.";
            return Ok();
        }
        // NotFound is checked before Conflict, the reverse of the order in CreateUser.
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("User not found.");
        if (result.Status == Ardalis.Result.ResultStatus.Conflict)
            return Conflict(result.Errors);
        return BadRequest(result.ValidationErrors);
    }

    /// <summary>
    /// Delete multiple users by ids. Returns 200 OK on success.
    /// </summary>
    [HttpPost("bulk-delete")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> BulkDelete([FromBody] Models.BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        // Each id is deleted with its own command, and a failure does not stop the loop. For ids
        // [a, b, c] where b fails, a and c stay deleted but the response is a 400 reading "Failed
        // to delete user b."
        var errors = new List<string>();
        foreach (var id in request.Ids)
        {
            var result = await _sender.Send(new DeleteUserCommand(id), cancellationToken);
            if (!result.IsSuccess)
                errors.Add($"Failed to delete user {id}.");
        }
        // All failure messages are joined with spaces into a single detail string.
        if (errors.Count > 0)
            return ControllerResponseHelpers.BadRequestWithDetail(string.Join(" ", errors));
        // This line runs only when no delete failed, so Ids.Count equals the number of successful
        // deletes. An empty list sends no commands and returns 200 with "0 user(s) deleted
        // successfully."
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} user(s) deleted successfully.";
        return Ok();
    }

    /// <summary>
    /// Delete a user by id. Returns 200 OK on success.
    /// </summary>
    [HttpDelete("{id:guid}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> DeleteUser(Guid id, CancellationToken cancellationToken)
    {
        // Same command as one iteration of BulkDelete. Here the NotFound status is kept apart from
        // other failures.
        var result = await _sender.Send(new DeleteUserCommand(id), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "User deleted successfully.";
            return Ok();
        }
        // Statuses other than NotFound share one 400 message covering both bad input and a refusal
        // to delete.
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("User not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request or user cannot be deleted.");
    }

    /// <summary>
    /// Set initial password using invite token (no authentication required).
    /// </summary>
    [HttpPost("set-initial-password")]
    [AllowAnonymous]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> SetInitialPassword([FromBody] SetInitialPasswordRequest request, CancellationToken cancellationToken)
    {
        // Token and both passwords are passed with null-forgiving operators, and NewPassword is
        // not compared with ConfirmPassword in this action. Because the endpoint is anonymous, the
        // token is the only input that ties the request to a user.
        var result = await _sender.Send(
            new SetInitialPasswordCommand(request.Token!, request.NewPassword!, request.ConfirmPassword!),
            cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Password set successfully. You can now sign in.";
            return Ok();
        }
        // NotFound is reported as an invalid or expired token. Every other failure returns 400
        // with ValidationErrors.
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Invalid or expired invite token.");
        return BadRequest(result.ValidationErrors);
    }
}
