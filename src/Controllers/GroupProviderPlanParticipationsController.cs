/*
 * Serves HTTP endpoints to list, read, create, update, delete, bulk-delete and spreadsheet-import
 * provider-plan participation records. Each action builds a MediatR query or command from route,
 * query-string or body values and dispatches it through ISender. It then maps the returned result
 * to an HTTP response: success gives 200 or 201, NotFound gives 404, Conflict gives 409, and other
 * failures give 400. Successful writes store a message in HttpContext.Items under the
 * "ApiResponse.Message" key. Import is the one action that also needs the current organization id,
 * which it looks up for each request.
 */
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.GroupProviderPlanParticipations.Commands.CreateGroupProviderPlanParticipation;
using MeldaLix.Application.GroupProviderPlanParticipations.Commands.DeleteGroupProviderPlanParticipation;
using MeldaLix.Application.GroupProviderPlanParticipations.Commands.UpdateGroupProviderPlanParticipation;
using MeldaLix.Application.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipationDetail;
using MeldaLix.Application.GroupProviderPlanParticipations.Queries.GetGroupProviderPlanParticipations;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Settings.Commands.BulkImport;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Api.Models;
using MeldaLix.Domain.Enums;
using Ardalis.Result;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// [Authorize] on the class covers every action, and the [controller] token makes the route prefix
/// api/GroupProviderPlanParticipations.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class GroupProviderPlanParticipationsController : ControllerBase
{
    /// <summary>
    /// Dispatcher for every query and command this controller issues.
    /// </summary>
    private readonly ISender _sender;
    /// <summary>
    /// Read only by BulkImport to scope imported rows to the caller's organization.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public GroupProviderPlanParticipationsController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<GroupProviderPlanParticipationListItemDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<PaginatedList<GroupProviderPlanParticipationListItemDto>>> GetGroupProviderPlanParticipations(
        [FromQuery] Guid? entityProviderId,
        [FromQuery] Guid? planId,
        [FromQuery] bool? isActive,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? searchFields,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterProvider,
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
        CancellationToken cancellationToken = default)
    {
        // Arguments are positional, so their order must match the query's constructor parameters
        // exactly. If paging is omitted it defaults to page 1 with 10 rows, so a bare GET returns
        // the first ten matches. The list is returned as is, with no status check.
        var list = await _sender.Send(new GetGroupProviderPlanParticipationsQuery(
            entityProviderId, planId, isActive, search, searchField, searchFields, sortBy, sortOrder,
            filterProvider, filterPlan, filterParticipationStatus, filterEffectiveFromFrom, filterEffectiveFromTo,
            filterEffectiveToFrom, filterEffectiveToTo, filterSource, filterCreatedBy, filterCreatedFrom, filterCreatedTo,
            pageNumber ?? 1, pageSize ?? 10), cancellationToken);
        return Ok(list);
    }

    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(GroupProviderPlanParticipationDetailDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<GroupProviderPlanParticipationDetailDto>> GetGroupProviderPlanParticipation(Guid id, CancellationToken cancellationToken = default)
    {
        // The id arrives through the {id:guid} route constraint, so non-GUID paths never reach
        // this action.
        var result = await _sender.Send(new GetGroupProviderPlanParticipationDetailQuery(id), cancellationToken);
        if (result.IsSuccess)
            return Ok(result.Value);
        if (result.Status == ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Provider-plan participation not found.");
        // Any failure other than NotFound collapses into one generic 400, and the result's errors
        // are not passed on.
        return ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    [HttpPost]
    [ProducesResponseType(typeof(Guid), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<Guid>> CreateGroupProviderPlanParticipation([FromBody] CreateGroupProviderPlanParticipationRequest request, CancellationToken cancellationToken = default)
    {
        // EntityProviderId, PayerId, PlanId, status, dates, source and the active flag are copied
        // from the body in the order the command expects.
        var result = await _sender.Send(new CreateGroupProviderPlanParticipationCommand(
            request.EntityProviderId, request.PayerId, request.PlanId, request.ParticipationStatus, request.EffectiveFrom,
            request.EffectiveTo, request.Source, request.IsActive), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Provider-plan participation created successfully.";
            // Returns 201 with a Location header built from the detail action's route and the new
            // id, and the body is the new Guid.
            return CreatedAtAction(nameof(GetGroupProviderPlanParticipation), new { id = result.Value }, result.Value);
        }
        if (result.Status == ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Provider or plan not found.");
        // Every remaining failure status becomes a 400 whose body is result.ValidationErrors only.
        return BadRequest(result.ValidationErrors);
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateGroupProviderPlanParticipation(Guid id, [FromBody] UpdateGroupProviderPlanParticipationRequest request, CancellationToken cancellationToken = default)
    {
        // The record id comes from the route, not the body, so the URL decides which record is
        // updated.
        var result = await _sender.Send(new UpdateGroupProviderPlanParticipationCommand(
            id, request.EntityProviderId, request.PayerId, request.PlanId, request.ParticipationStatus, request.EffectiveFrom,
            request.EffectiveTo, request.Source, request.IsActive), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Provider-plan participation updated successfully.";
            // Success returns 200 with an empty body; the message lives only in HttpContext.Items.
            return Ok();
        }
        if (result.Status == ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Provider or plan not found.");
        return BadRequest(result.ValidationErrors);
    }

    [HttpDelete("{id:guid}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<IActionResult> DeleteGroupProviderPlanParticipation(Guid id, CancellationToken cancellationToken = default)
    {
        // Delete distinguishes three failure outcomes: NotFound, Conflict and everything else.
        var result = await _sender.Send(new DeleteGroupProviderPlanParticipationCommand(id), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Provider-plan participation deleted successfully.";
            return Ok();
        }
        if (result.Status == ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Provider or plan not found.");
        // The 409 detail uses the handler's first error message and falls back to a fixed sentence
        // when the handler gives none.
        if (result.Status == ResultStatus.Conflict)
            return ControllerResponseHelpers.ConflictWithDetail(result.Errors.FirstOrDefault() ?? "Group provider participation cannot be deleted because it is in use.");
        return BadRequest(result.ValidationErrors);
    }

    /// <summary>
    /// Ids are deleted one at a time, in request order, each through the same single-delete
    /// command. A failure does not stop the loop, and the controller does not undo deletions that
    /// already succeeded. For ids [a, b, c] where only b fails, a and c are deleted and the
    /// response is 400 "Failed to delete b."
    /// </summary>
    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        // Collects one message per failed id so the caller learns every id that failed, not just
        // the first.
        var errors = new List<string>();
        foreach (var id in request.Ids)
        {
            var result = await _sender.Send(new DeleteGroupProviderPlanParticipationCommand(id), cancellationToken);
            if (!result.IsSuccess)
                errors.Add($"Failed to delete {id}.");
            
        }
        // Any single failure turns the whole response into a 400 even though other rows may
        // already be gone.
        if (errors.Count > 0)
            return ControllerResponseHelpers.BadRequestWithDetail(string.Join(" ", errors));
        
        // Reached only when every id succeeded, so the count equals the request size; an empty
        // list gives 200 with "0 record(s)".
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    [HttpGet("templates/import")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        // The template is built for the GroupProviderPlanParticipation import type, and its bytes,
        // content type and file name go straight into the file response.
        var response = await _sender.Send(new GetBulkImportTemplateQuery(SettingsImportType.GroupProviderPlanParticipation), cancellationToken);
        return File(response.Content, response.ContentType, response.FileName);
    }

    [HttpPost("import")]
    [ProducesResponseType(typeof(BulkImportResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<BulkImportResult>> BulkImport(IFormFile file, CancellationToken cancellationToken)
    {
        // A missing or zero-length upload is rejected before the organization lookup or any
        // copying.
        if (file == null || file.Length == 0)
            return BadRequest("No file or empty file.");
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // Without an organization context the import is refused with 403, because the command
        // needs an organization id.
        if (!orgId.HasValue)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");
        // The whole upload is buffered in memory. With await using, the stream is disposed only
        // after the import command has finished reading it.
        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        // CopyToAsync leaves the position at the end, so it is reset to 0; otherwise the importer
        // would read no data.
        ms.Position = 0;
        var result = await _sender.Send(new BulkImportSettingsCommand(
            SettingsImportType.GroupProviderPlanParticipation,
            orgId.Value,
            ms,
            file.FileName ?? "upload.xlsx"), cancellationToken);
        // When errors exist they are joined with "; " into a single 400 detail; otherwise a short
        // generic message is used.
        if (!result.Success)
            return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.Count > 0 ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors) : "Import failed.");
        // The success message reports the handler's RowsImported count, and the full import result
        // is returned as the 200 body.
        HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} group provider-plan participations imported successfully.";
        return Ok(result);
    }
}
