/*
 * Exposes HTTP endpoints that turn each request into a MediatR query or command and map the
 * returned Ardalis.Result status to an HTTP response. Create and update bodies arrive as the
 * request records at the bottom and are copied field by field into commands, while the list and
 * bulk actions bind their MediatR message directly. Each action checks a different set of
 * statuses: list rejects any failure, by-id maps only NotFound, create and bulk map only Invalid,
 * update maps NotFound then Invalid, and delete maps only NotFound.
 */
using Ardalis.Result;
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.EntityPlanParticipations.Commands.BulkCreateEntityPlanParticipations;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Manages entity-to-plan participation records (Command Center module).
/// Tracks which payer plans a service entity contracts/participates in.
/// </summary>
public partial class EntityPlanParticipationsController
{
    /// <summary>Bulk-create entity-plan participations for multiple plans in one operation.</summary>
    [HttpPost("bulk")]
    public async Task<IActionResult> BulkCreateEntityPlanParticipations([FromBody] BulkCreateEntityPlanParticipationsCommand command, CancellationToken cancellationToken)
    {
        // The command itself is the JSON body, so its shape is the API contract with no request
        // record in between.
        var result = await _sender.Send(command, cancellationToken);
        if (result.Status == ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Entity or plan not found.");
        if (!result.IsSuccess)
            return BadRequest(result.ValidationErrors);
        return Ok(result.Value);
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
