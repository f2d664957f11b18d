/*
 * Exposes authorized HTTP endpoints for facility-plan participation records. Each action turns
 * route, query or body values into a MediatR query or command, sends it through ISender and maps
 * the Ardalis result status to an HTTP response. Only the create action reads the current
 * organization and refuses the request when there is none. On a successful write the action stores
 * a message in HttpContext.Items under the "ApiResponse.Message" key. Bulk delete sends the
 * single-item delete command once per id.
 */
using MeldaLix.Api.Infrastructure;
using MeldaLix.Api.Models;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.FacilityPlanParticipations.Commands.CreateFacilityPlanParticipation;
using MeldaLix.Application.FacilityPlanParticipations.Commands.DeleteFacilityPlanParticipation;
using MeldaLix.Application.FacilityPlanParticipations.Commands.UpdateFacilityPlanParticipation;
using MeldaLix.Application.FacilityPlanParticipations.Queries.GetFacilityPlanParticipationDetail;
using MeldaLix.Application.FacilityPlanParticipations.Queries.GetFacilityPlanParticipations;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// With ApiController, a body that fails model validation gets an automatic 400 before any action
/// below runs.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class FacilityPlanParticipationsController : ControllerBase
{
    private readonly ISender _sender;
    /// <summary>
    /// Only CreateFacilityPlanParticipation uses this, to stamp new records with the caller's
    /// organization.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public FacilityPlanParticipationsController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    /// <summary>
    /// Every filter is passed through unchanged and this action applies only the paging defaults.
    /// With no pageNumber or pageSize the query asks for page 1 with 10 items. The query result is
    /// returned as 200 without any status check.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<FacilityPlanParticipationListItemDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<PaginatedList<FacilityPlanParticipationListItemDto>>> GetFacilityPlanParticipations(
        [FromQuery] Guid? facilityId,
        [FromQuery] Guid? planId,
        [FromQuery] bool? isActive,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterFacility,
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
        // Arguments are positional, so they must follow the query's constructor order. Many
        // neighbours share a type (string?, DateTime?), so swapping two would still compile but
        // filter on the wrong field.
        var result = await _sender.Send(new GetFacilityPlanParticipationsQuery(
            facilityId,
            planId,
            isActive,
            search,
            searchField,
            sortBy,
            sortOrder,
            filterFacility,
            filterPlan,
            filterParticipationStatus,
            filterEffectiveFromFrom,
            filterEffectiveFromTo,
            filterEffectiveToFrom,
            filterEffectiveToTo,
            filterSource,
            filterCreatedBy,
            filterCreatedFrom,
            filterCreatedTo,
            pageNumber ?? 1,
            pageSize ?? 10), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// The guid route constraint means a non-guid id never reaches this action and routing answers
    /// instead.
    /// </summary>
    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(FacilityPlanParticipationDetailDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<FacilityPlanParticipationDetailDto>> GetFacilityPlanParticipation(
        Guid id,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetFacilityPlanParticipationDetailQuery(id), cancellationToken);
        if (result.IsSuccess)
            return Ok(result.Value);
        // Any failure other than NotFound becomes a generic 400, and the result's own errors are
        // discarded.
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Facility-plan participation not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    [HttpPost]
    [ProducesResponseType(typeof(Guid), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<Guid>> CreateFacilityPlanParticipation(
        [FromBody] CreateFacilityPlanParticipationRequest request,
        CancellationToken cancellationToken)
    {
        // A missing organization ends the request with 403 before any command is sent.
        var organizationId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (organizationId is null)
        {
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");
        }

        // The organization comes from the current context, never from the request body, so a
        // client cannot choose it.
        var command = new CreateFacilityPlanParticipationCommand(
            organizationId.Value,
            request.FacilityId,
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
            HttpContext.Items["ApiResponse.Message"] = "Facility-plan participation created successfully.";
            // The Location header points at GetFacilityPlanParticipation with the new id, and the
            // body holds only that id.
            return CreatedAtAction(nameof(GetFacilityPlanParticipation), new { id = result.Value }, result.Value);
        }

        // Every other failure falls through to a 400 carrying ValidationErrors, which holds no
        // entries when the failure carries no validation errors.
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Facility or plan not found.");
        }

        return BadRequest(result.ValidationErrors);
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateFacilityPlanParticipation(
        Guid id,
        [FromBody] UpdateFacilityPlanParticipationRequest request,
        CancellationToken cancellationToken)
    {
        // Unlike create, no organization id is passed. The record id comes from the route, not
        // from the body.
        var command = new UpdateFacilityPlanParticipationCommand(
            id,
            request.FacilityId,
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
            HttpContext.Items["ApiResponse.Message"] = "Facility-plan participation updated successfully.";
            return Ok();
        }

        // Every NotFound gets this message, including when the participation itself rather than a
        // facility or plan is missing.
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Facility or plan not found.");
        }

        return BadRequest(result.ValidationErrors);
    }

    [HttpDelete("{id:guid}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<IActionResult> DeleteFacilityPlanParticipation(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new DeleteFacilityPlanParticipationCommand(id), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Facility-plan participation deleted successfully.";
            return Ok();
        }

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Facility-plan participation not found.");
        }

        // Conflict becomes 409 with the handler's first error message, or a fixed fallback when
        // the handler supplies none.
        if (result.Status == Ardalis.Result.ResultStatus.Conflict)
        {
            return ControllerResponseHelpers.ConflictWithDetail(
                result.Errors.FirstOrDefault() ?? "Facility participation cannot be deleted because it is in use.");
        }

        return BadRequest(result.ValidationErrors);
    }

    /// <summary>
    /// Ids are deleted one at a time in list order, each in its own command, and a failure does not
    /// stop the loop. Deletions that succeeded are not undone. For ids A, B and C where only B
    /// fails, A and C are deleted and the response is 400 "Failed to delete B.". The failure's
    /// status and reason are dropped.
    /// </summary>
    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete(
        [FromBody] BulkDeleteRequest request,
        CancellationToken cancellationToken)
    {
        var errors = new List<string>();

        foreach (var id in request.Ids)
        {
            var result = await _sender.Send(
                new DeleteFacilityPlanParticipationCommand(id),
                cancellationToken);
            if (!result.IsSuccess)
            {
                errors.Add($"Failed to delete {id}.");
            }
        }

        // The response is 400 when any one id failed, even if the others were deleted.
        if (errors.Count > 0)
        {
            return ControllerResponseHelpers.BadRequestWithDetail(string.Join(" ", errors));
        }

        // Reached only when no delete failed, so the count equals the number of ids sent. An empty
        // list gives 200 with "0 record(s) deleted successfully.".
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }
}
