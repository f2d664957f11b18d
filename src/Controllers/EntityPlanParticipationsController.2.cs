/*
 * Exposes HTTP endpoints that turn each request into a MediatR query or command and map the
 * returned Ardalis.Result status to an HTTP response. Create and update bodies arrive as the
 * request records at the bottom and are copied field by field into commands, while the list and
 * bulk actions bind their MediatR message directly. Each action checks a different set of
 * statuses: list rejects any failure, by-id maps only NotFound, create and bulk map only Invalid,
 * update maps NotFound then Invalid, and delete maps only NotFound.
 */
using MeldaLix.Application.Features.CommandCenter.EntityPlanParticipations.Commands.BulkCreateEntityPlanParticipations;
using MeldaLix.Application.Features.CommandCenter.EntityPlanParticipations.Commands.CreateEntityPlanParticipation;
using MeldaLix.Application.Features.CommandCenter.EntityPlanParticipations.Commands.DeleteEntityPlanParticipation;
using MeldaLix.Application.Features.CommandCenter.EntityPlanParticipations.Commands.UpdateEntityPlanParticipation;
using MeldaLix.Application.Features.CommandCenter.EntityPlanParticipations.Queries.GetEntityPlanParticipationById;
using MeldaLix.Application.Features.CommandCenter.EntityPlanParticipations.Queries.GetEntityPlanParticipations;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Manages entity-to-plan participation records (Command Center module).
/// Tracks which payer plans a service entity contracts/participates in.
/// </summary>
[ApiController]
[Route("api/[controller]")]
public class EntityPlanParticipationsController : ControllerBase
{
    /// <summary>
    /// The only dependency; every action goes through it, so the controller holds no data of its
    /// own.
    /// </summary>
    private readonly IMediator _mediator;

    public EntityPlanParticipationsController(IMediator mediator)
        => _mediator = mediator;

    /// <summary>Get paginated list of entity-plan participations with search and filtering.</summary>
    [HttpGet]
    public async Task<IActionResult> GetEntityPlanParticipations([FromQuery] GetEntityPlanParticipationsQuery query)
    {
        // The query object is filled from query-string parameters, so its paging and filter fields
        // come straight from the URL.
        var result = await _mediator.Send(query);
        // Any non-success status, NotFound included, becomes a 400 with the result as body.
        if (!result.IsSuccess)
            return BadRequest(result);
        return Ok(result);
    }

    /// <summary>Get a single entity-plan participation with full details (payer, plan, entity info).</summary>
    [HttpGet("{id}")]
    public async Task<IActionResult> GetEntityPlanParticipationById(Guid id)
    {
        // Only NotFound is mapped here; every other status reaches Ok with the result object as
        // body.
        var result = await _mediator.Send(new GetEntityPlanParticipationByIdQuery { Id = id });
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return NotFound();
        return Ok(result);
    }

    /// <summary>Create a new entity-plan participation.</summary>
    [HttpPost]
    public async Task<IActionResult> CreateEntityPlanParticipation([FromBody] CreateEntityPlanParticipationRequest request)
    {
        // Arguments are positional and must follow the command constructor's order; EffectiveFrom
        // and EffectiveTo are both DateTime?, so swapping them would still compile.
        var result = await _mediator.Send(new CreateEntityPlanParticipationCommand(
            request.EntityId, request.PayerId, request.PlanId,
            request.ParticipationStatus, request.EffectiveFrom, request.EffectiveTo,
            request.Source, request.IsActive));

        if (result.Status == Ardalis.Result.ResultStatus.Invalid)
            return BadRequest(result);

        // result.Value is used as the new record's id, so the Location header points to the by-id
        // action, for example api/EntityPlanParticipations/{that id}.
        return CreatedAtAction(nameof(GetEntityPlanParticipationById), new { id = result.Value }, result);
    }

    /// <summary>Bulk-create entity-plan participations for multiple plans in one operation.</summary>
    [HttpPost("bulk")]
    public async Task<IActionResult> BulkCreateEntityPlanParticipations([FromBody] BulkCreateEntityPlanParticipationsCommand command)
    {
        // The command itself is the JSON body, so its shape is the API contract with no request
        // record in between.
        var result = await _mediator.Send(command);
        if (result.Status == Ardalis.Result.ResultStatus.Invalid)
            return BadRequest(result);
        return Ok(result);
    }

    /// <summary>Update an existing entity-plan participation.</summary>
    [HttpPut("{id}")]
    public async Task<IActionResult> UpdateEntityPlanParticipation(Guid id, [FromBody] UpdateEntityPlanParticipationRequest request)
    {
        // The id comes from the route and is passed first; the body carries no id of its own.
        var result = await _mediator.Send(new UpdateEntityPlanParticipationCommand(
            id, request.EntityId, request.PayerId, request.PlanId,
            request.ParticipationStatus, request.EffectiveFrom, request.EffectiveTo,
            request.Source, request.IsActive));

        // NotFound is checked before Invalid, so a missing record answers 404 even if the body is
        // also invalid.
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return NotFound();
        if (result.Status == Ardalis.Result.ResultStatus.Invalid)
            return BadRequest(result);

        return Ok(result);
    }

    /// <summary>Soft-delete (mark inactive) an entity-plan participation.</summary>
    [HttpDelete("{id}")]
    public async Task<IActionResult> DeleteEntityPlanParticipation(Guid id)
    {
        var result = await _mediator.Send(new DeleteEntityPlanParticipationCommand(id));

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return NotFound();

        // The result body is dropped; success returns an empty 204.
        return NoContent();
    }
}

/// <summary>
/// IsActive has a default of true, so a create body that omits it asks for an active record.
/// </summary>
public record CreateEntityPlanParticipationRequest(
    Guid EntityId,
    Guid PayerId,
    Guid? PlanId,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive = true);

/// <summary>
/// Unlike the create request, no default is declared for IsActive here.
/// </summary>
public record UpdateEntityPlanParticipationRequest(
    Guid EntityId,
    Guid PayerId,
    Guid? PlanId,
    ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom,
    DateTime? EffectiveTo,
    ParticipationSource Source,
    bool IsActive);
