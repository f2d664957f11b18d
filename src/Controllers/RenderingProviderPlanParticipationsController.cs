/*
 * Exposes authorized CRUD, bulk delete and Excel import/template endpoints for provider-plan
 * participations under api/RenderingProviderPlanParticipations. Each action turns route, query or
 * body input into one MediatR query or command, sends it through ISender, and maps the returned
 * Ardalis Result status to an HTTP response. Successful writes also leave a message in
 * HttpContext.Items under "ApiResponse.Message". Only the import action needs the current
 * organization, which it resolves before buffering the uploaded file into memory and handing it to
 * the shared settings bulk-import command.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.RenderingProviderPlanParticipations.Commands.CreateRenderingProviderPlanParticipation;
using MeldaLix.Application.RenderingProviderPlanParticipations.Commands.DeleteRenderingProviderPlanParticipation;
using MeldaLix.Application.RenderingProviderPlanParticipations.Commands.UpdateRenderingProviderPlanParticipation;
using MeldaLix.Application.RenderingProviderPlanParticipations.Queries.GetRenderingProviderPlanParticipationDetail;
using MeldaLix.Application.RenderingProviderPlanParticipations.Queries.GetRenderingProviderPlanParticipations;
using MeldaLix.Application.Settings.Commands.BulkImport;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Api.Infrastructure;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Provider-plan participation (RenderingProviderPlanParticipation). List, get, create, update, delete, import, template.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class RenderingProviderPlanParticipationsController : ControllerBase
{
    private readonly ISender _sender;
    /// <summary>
    /// Used only by BulkImport, which cannot run without an organization id; the other actions do
    /// not read it.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public RenderingProviderPlanParticipationsController(
        ISender sender,
        ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    /// <summary>
    /// Returns paginated list of provider-plan participations with DataGrid filtering (search, searchFields, filters).
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<RenderingProviderPlanParticipationListItemDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<PaginatedList<RenderingProviderPlanParticipationListItemDto>>> GetRenderingProviderPlanParticipations(
        [FromQuery] Guid? entityProviderId = null,
        [FromQuery] Guid? planId = null,
        [FromQuery] bool? isActive = null,
        [FromQuery] string? search = null,
        [FromQuery] string? searchField = null,
        [FromQuery] string? searchFields = null,
        [FromQuery] string? sortBy = null,
        [FromQuery] string? sortOrder = null,
        [FromQuery] string? filterProvider = null,
        [FromQuery] string? filterPlan = null,
        [FromQuery] ParticipationStatus? filterParticipationStatus = null,
        [FromQuery] ParticipationSource? filterSource = null,
        [FromQuery] DateTime? filterEffectiveFromStart = null,
        [FromQuery] DateTime? filterEffectiveFromEnd = null,
        [FromQuery] DateTime? filterEffectiveToStart = null,
        [FromQuery] DateTime? filterEffectiveToEnd = null,
        [FromQuery] string? filterCreatedBy = null,
        [FromQuery] DateTime? filterCreatedFrom = null,
        [FromQuery] DateTime? filterCreatedTo = null,
        [FromQuery] int? pageNumber = 1,
        [FromQuery] int? pageSize = 10,
        CancellationToken cancellationToken = default)
    {
        // Every query-string value is copied unchanged into the query. Page values fall back to 1
        // and 10 when null and are not range-checked here, so pageSize=0 reaches the handler as 0.
        var query = new GetRenderingProviderPlanParticipationsQuery(
            EntityProviderId: entityProviderId,
            PlanId: planId,
            IsActive: isActive,
            Search: search,
            SearchField: searchField,
            SearchFields: searchFields,
            SortBy: sortBy,
            SortOrder: sortOrder,
            FilterProvider: filterProvider,
            FilterPlan: filterPlan,
            FilterParticipationStatus: filterParticipationStatus,
            FilterSource: filterSource,
            FilterEffectiveFromStart: filterEffectiveFromStart,
            FilterEffectiveFromEnd: filterEffectiveFromEnd,
            FilterEffectiveToStart: filterEffectiveToStart,
            FilterEffectiveToEnd: filterEffectiveToEnd,
            FilterCreatedBy: filterCreatedBy,
            FilterCreatedFrom: filterCreatedFrom,
            FilterCreatedTo: filterCreatedTo,
            PageNumber: pageNumber ?? 1,
            PageSize: pageSize ?? 10);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Gets a provider-plan participation by id with full details.
    /// </summary>
    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(RenderingProviderPlanParticipationDetailDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<RenderingProviderPlanParticipationDetailDto>> GetRenderingProviderPlanParticipation(
        Guid id,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetRenderingProviderPlanParticipationDetailQuery(id), cancellationToken);

        if (result.IsSuccess)
            return Ok(result.Value);
        // Only NotFound gets its own response; any other failed status collapses into the same
        // generic 400.
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Provider-plan participation not found.");
        return ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    /// <summary>
    /// Creates a provider-plan participation. Returns the new id.
    /// </summary>
    [HttpPost]
    [ProducesResponseType(typeof(Guid), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<Guid>> CreateRenderingProviderPlanParticipation(
        [FromBody] CreateRenderingProviderPlanParticipationRequest request,
        CancellationToken cancellationToken)
    {
        // The request body is mapped field by field, so a new request property has no effect until
        // it is added to this constructor call.
        var command = new CreateRenderingProviderPlanParticipationCommand(
            request.EntityProviderId,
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
            HttpContext.Items["ApiResponse.Message"] = "Provider-plan participation created successfully.";
            // CreatedAtAction points the Location header at the GET-by-id action with the new id,
            // and the same id is also the 201 response body.
            return CreatedAtAction(nameof(GetRenderingProviderPlanParticipation), new { id = result.Value }, result.Value);
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Provider or plan not found.");
        // Every failure other than NotFound returns the raw ValidationErrors collection, which may
        // be empty when the handler failed with some other status.
        return BadRequest(result.ValidationErrors);
    }

    /// <summary>
    /// Updates a provider-plan participation.
    /// </summary>
    [HttpPut("{id:guid}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateRenderingProviderPlanParticipation(
        Guid id,
        [FromBody] UpdateRenderingProviderPlanParticipationRequest request,
        CancellationToken cancellationToken)
    {
        // The route id is passed first and identifies the record; the body holds only the new
        // values.
        var command = new UpdateRenderingProviderPlanParticipationCommand(
            id,
            request.EntityProviderId,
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
            HttpContext.Items["ApiResponse.Message"] = "Provider-plan participation updated successfully.";
            return Ok();
        }
        // Update and delete reuse the create action's NotFound text.
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Provider or plan not found.");
        return BadRequest(result.ValidationErrors);
    }

    /// <summary>
    /// Deletes a provider-plan participation.
    /// </summary>
    [HttpDelete("{id:guid}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<IActionResult> DeleteRenderingProviderPlanParticipation(
        Guid id,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new DeleteRenderingProviderPlanParticipationCommand(id), cancellationToken);

        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Provider-plan participation deleted successfully.";
            return Ok();
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Provider or plan not found.");
        // The handler's first error message is shown when present; otherwise the fixed in-use text
        // is used.
        if (result.Status == Ardalis.Result.ResultStatus.Conflict)
            return ControllerResponseHelpers.ConflictWithDetail(result.Errors.FirstOrDefault() ?? "Rendering provider participation cannot be deleted because it is in use.");
        return BadRequest(result.ValidationErrors);
    }

    /// <summary>
    /// Bulk deletes provider-plan participations by IDs.
    /// </summary>
    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] MeldaLix.Api.Models.BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        // Collects one message per id that failed, whatever the failure status was.
        var errors = new List<string>();
        foreach (var id in request.Ids)
        {
            // Each id is deleted by its own command and awaited in turn. A failure does not stop
            // the loop, so later ids are still sent.
            var result = await _sender.Send(new DeleteRenderingProviderPlanParticipationCommand(id), cancellationToken);
            if (!result.IsSuccess)
                errors.Add($"Failed to delete {id}.");
        }

        // Any failure turns the whole call into 400. With ids A, B and C where only B fails, the
        // detail is "Failed to delete B." even though A and C were each sent a delete that
        // succeeded.
        if (errors.Count > 0)
            return ControllerResponseHelpers.BadRequestWithDetail(string.Join(" ", errors));

        // The count is the number of ids supplied, not a count returned by the handlers. Three ids
        // that all succeed give "3 record(s) deleted successfully."
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    /// <summary>
    /// Downloads the Excel template for provider-plan participation import.
    /// </summary>
    [HttpGet("templates/import")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        // The template comes from the shared settings template query, selected by the import type,
        // and is returned as a file download with the handler's content type and file name.
        var response = await _sender.Send(new GetBulkImportTemplateQuery(SettingsImportType.RenderingProviderPlanParticipation), cancellationToken);
        return File(response.Content, response.ContentType, response.FileName);
    }

    /// <summary>
    /// Imports provider-plan participations from Excel.
    /// </summary>
    [HttpPost("import")]
    [ProducesResponseType(typeof(BulkImportResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<BulkImportResult>> BulkImport(IFormFile file, CancellationToken cancellationToken)
    {
        // A missing multipart field binds as null and an empty upload has length zero. Both are
        // rejected before any other work is done.
        if (file == null || file.Length == 0)
            return BadRequest("No file or empty file.");

        // The organization id is checked before the file is read. Without it the action returns
        // 403 and the upload is never copied.
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (!orgId.HasValue)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

        // The upload is buffered into memory in full. The stream is disposed when the action
        // returns, so the handler has to finish reading it inside the Send call.
        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        // CopyToAsync leaves the position at the end. Rewinding lets the import read from the
        // first byte instead of seeing an empty stream.
        ms.Position = 0;

        // The fallback name is used only when the upload reports no file name.
        var result = await _sender.Send(
            new BulkImportSettingsCommand(SettingsImportType.RenderingProviderPlanParticipation, orgId.Value, ms, file.FileName ?? "upload.xlsx"),
            cancellationToken);

        // With errors "Row 2: bad date" and "Row 5: unknown plan" the detail ends "re-upload: Row
        // 2: bad date; Row 5: unknown plan". A failure with no listed errors gives just "Import
        // failed."
        if (!result.Success)
            return ControllerResponseHelpers.BadRequestWithDetail(
                result.Errors.Count > 0
                    ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors)
                    : "Import failed.");
        // On success the full BulkImportResult is returned as the body, and the message reports
        // its RowsImported count.
        HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} rendering provider-plan participations imported successfully.";
        return Ok(result);
    }
}
