/*
 * Exposes authenticated HTTP endpoints that list, read, create, update and delete entity-plan
 * participations by building a MediatR query or command and passing it to the injected sender.
 * Handler results are mapped to HTTP responses: success gives 200 or 201, a NotFound status gives
 * 404 with a detail message, Conflict on delete gives 409, and other failures give 400. Only
 * creation reads the current organization id, and it refuses with a forbid response when none is
 * available. Successful writes store a human-readable message in HttpContext.Items under the key
 * "ApiResponse.Message".
 */
using Ardalis.Result;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.EntityPlanParticipations.Commands.CreateEntityPlanParticipation;
using MeldaLix.Application.EntityPlanParticipations.Commands.DeleteEntityPlanParticipation;
using MeldaLix.Application.EntityPlanParticipations.Commands.UpdateEntityPlanParticipation;
using MeldaLix.Application.EntityPlanParticipations.Queries.GetEntityPlanParticipationDetail;
using MeldaLix.Application.EntityPlanParticipations.Queries.GetEntityPlanParticipations;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public partial class EntityPlanParticipationsController : ControllerBase
{
    private readonly ISender _sender;
    /// <summary>
    /// Used only by the create endpoint; update and delete send commands without an organization
    /// id.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public EntityPlanParticipationsController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<EntityPlanParticipationListItemDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<PaginatedList<EntityPlanParticipationListItemDto>>> GetEntityPlanParticipations(
        [FromQuery] Guid? entityId,
        [FromQuery] Guid? planId,
        [FromQuery] bool? isActive,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterEntity,
        [FromQuery] string? filterPlan,
        [FromQuery] ParticipationStatus? filterParticipationStatus,
        [FromQuery] DateTime? filterEffectiveFromFrom,
        [FromQuery] DateTime? filterEffectiveFromTo,
        [FromQuery] DateTime? filterEffectiveToFrom,
        [FromQuery] DateTime? filterEffectiveToTo,
        [FromQuery] ParticipationSource? filterSource,
        [FromQuery] string? filterCreatedBy,
        [FromQuery] DateTime? filterCreatedFrom,
        [FromQuery] DateTime? filterCreatedTo,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // Every filter is forwarded unchanged, and only paging gets defaults, so a request with no
        // paging parameters asks for page 1 with 10 items.
        var result = await _sender.Send(
            new GetEntityPlanParticipationsQuery(
                entityId, planId, isActive, search, searchField, sortBy, sortOrder,
                filterEntity, filterPlan, filterParticipationStatus,
                filterEffectiveFromFrom, filterEffectiveFromTo, filterEffectiveToFrom, filterEffectiveToTo,
                filterSource, filterCreatedBy, filterCreatedFrom, filterCreatedTo,
                pageNumber ?? 1, pageSize ?? 10),
            cancellationToken);

        // The query result is returned as-is, with no success or status check as in the other
        // endpoints.
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(EntityPlanParticipationDetailDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<EntityPlanParticipationDetailDto>> GetEntityPlanParticipation(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetEntityPlanParticipationDetailQuery(id), cancellationToken);
        if (result.IsSuccess)
            return Ok(result.Value);

        // Any failure other than NotFound, whatever its status, collapses to the same generic 400
        // message.
        return result.Status == ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Entity-plan participation not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    [HttpPost]
    [ProducesResponseType(typeof(Guid), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<Guid>> CreateEntityPlanParticipation(
        [FromBody] CreateEntityPlanParticipationRequest request,
        CancellationToken cancellationToken)
    {
        // Checked before the command is built, so no handler runs when the organization context is
        // missing.
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (orgId == null)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

        var command = new CreateEntityPlanParticipationCommand(
            orgId.Value,
            request.EntityId,
            request.PayerId,
            request.PlanId,
            request.ParticipationStatus,
            request.EffectiveFrom,
            request.EffectiveTo,
            request.Source,
            request.IsActive);

        var result = await _sender.Send(command, cancellationToken);

        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Entity-plan participation created successfully.";
            // Returns 201 with a Location pointing at GetEntityPlanParticipation for the new id,
            // and the id itself as the body.
            return CreatedAtAction(nameof(GetEntityPlanParticipation), new { id = result.Value }, result.Value);
        }

        if (result.Status == ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Entity or plan not found.");

        // Any non-NotFound failure lands here, with the result's ValidationErrors list as the 400
        // body.
        return BadRequest(result.ValidationErrors);
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateEntityPlanParticipation(
        Guid id,
        [FromBody] UpdateEntityPlanParticipationRequest request,
        CancellationToken cancellationToken)
    {
        // The route id names the record to update, while the body supplies the new values.
        var command = new UpdateEntityPlanParticipationCommand(
            id,
            request.EntityId,
            request.PayerId,
            request.PlanId,
            request.ParticipationStatus,
            request.EffectiveFrom,
            request.EffectiveTo,
            request.Source,
            request.IsActive);

        var result = await _sender.Send(command, cancellationToken);

        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Entity-plan participation updated successfully.";
            return Ok();
        }

        // The same "Entity or plan not found" text is sent whichever record the handler failed to
        // find.
        if (result.Status == ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Entity or plan not found.");

        return BadRequest(result.ValidationErrors);
    }

    [HttpDelete("{id:guid}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<IActionResult> DeleteEntityPlanParticipation(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new DeleteEntityPlanParticipationCommand(id), cancellationToken);

        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Entity-plan participation deleted successfully.";
            return Ok();
        }

        if (result.Status == ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Entity-plan participation not found.");

        if (result.Status == ResultStatus.Conflict)
            return ControllerResponseHelpers.ConflictWithDetail(result.Errors.FirstOrDefault() ?? "Entity participation cannot be deleted because it is in use.");

        return BadRequest(result.ValidationErrors);
    }

    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] Models.BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        var errors = new List<string>();
        // Deletes run one at a time through the same command as the single delete endpoint, and a
        // failure does not stop the loop. For example, with ids a, b, c where only b fails, a and
        // c stay deleted and the response is 400 "Failed to delete b.".
        foreach (var id in request.Ids)
        {
            var result = await _sender.Send(new DeleteEntityPlanParticipationCommand(id), cancellationToken);
            if (!result.IsSuccess)
                errors.Add($"Failed to delete {id}.");
        }
        // Error strings are joined with spaces into one detail message, so the response lists
        // every failed id but not the reason for each failure.
        if (errors.Count > 0)
            return ControllerResponseHelpers.BadRequestWithDetail(string.Join(" ", errors));
        // Reached only when every delete succeeded, so the count of requested ids equals the
        // number deleted.
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }
}
