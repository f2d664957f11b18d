using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Roles.Commands.CreateRole;
using MeldaLix.Application.Roles.Commands.DeleteRole;
using MeldaLix.Application.Roles.Commands.UpdateRole;
using MeldaLix.Application.Roles.Queries.GetRoleDetail;
using MeldaLix.Application.Roles.Queries.GetRoles;
using MeldaLix.Api.Infrastructure;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class RolesController : ControllerBase
{
    private readonly ISender _sender;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public RolesController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<RoleDto>), 200)]
    public async Task<ActionResult<PaginatedList<RoleDto>>> GetRoles(
        [FromQuery] Guid? OrganizationId,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        OrganizationId = await this.ResolveOrganizationIdAsync(_currentOrg, OrganizationId, cancellationToken);
        var result = await _sender.Send(new GetRolesQuery(OrganizationId, pageNumber ?? 1, pageSize ?? 10), cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(RoleDetailDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<RoleDetailDto>> GetRole(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetRoleDetailQuery(id), cancellationToken);
        if (result.IsSuccess)
            return Ok(result.Value);
        return result.Status == ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Role not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    [HttpPost]
    [ProducesResponseType(typeof(Guid), 201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<Guid>> CreateRole([FromBody] CreateRoleRequest request, CancellationToken cancellationToken)
    {
        var id = await _sender.Send(new CreateRoleCommand(request.Name, request.Description, request.OrganizationId), cancellationToken);
        HttpContext.Items["ApiResponse.Message"] = $"Role with name '{request.Name}' created successfully.";
        return CreatedAtAction(nameof(GetRole), new { id }, id);
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> UpdateRole(Guid id, [FromBody] UpdateRoleRequest request, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new UpdateRoleCommand(id, request.Name, request.Description), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = $"Role with name '{request.Name}' updated successfully.";
            return Ok();
        }
        return result.Status == ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Role not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    [HttpDelete("{id:guid}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> DeleteRole(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new DeleteRoleCommand(id), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Role deleted successfully.";
            return Ok();
        }
        return result.Status == ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Role not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }
}
