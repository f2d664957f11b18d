/*
 * Serves the HTTP endpoints for insurance plans: listing, reading one, creating, updating,
 * deleting one or many, downloading an Excel import template and uploading a filled one. Each
 * action turns its route, query or body values into a MediatR query or command, sends it through
 * the injected sender and maps the handler's result status to an HTTP response. Create, update and
 * import first look up the current organization and answer 403 before sending anything when there
 * is none, while the list action resolves the organization through a helper. Successful writes
 * store a readable message in the request's Items under "ApiResponse.Message".
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MeldaLix.Api.Infrastructure;
using MeldaLix.Api.Models;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Plans.Commands.CreatePlan;
using MeldaLix.Application.Plans.Commands.DeletePlan;
using MeldaLix.Application.Plans.Commands.UpdatePlan;
using MeldaLix.Application.Plans.Queries.GetPlanDetail;
using MeldaLix.Application.Plans.Queries.GetPlans;
using MeldaLix.Application.Settings.Commands.BulkImport;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Authorize covers every action here, and the [controller] token makes the base route api/plans.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class PlansController : ControllerBase
{
    /// <summary>
    /// Dispatches every query and command; the controller holds no plan data itself.
    /// </summary>
    private readonly ISender _sender;
    /// <summary>
    /// Supplies the caller's organization ID, which create, update and import require before doing
    /// any work.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public PlansController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    /// <summary>
    /// Gets paginated list of plans (insurances) with search and sorting. The organization ID is resolved before the query is sent.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<PlanListItemDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<PaginatedList<PlanListItemDto>>> GetPlans(
        [FromQuery] Guid? payerId,
        [FromQuery] PayerStatus? status,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? searchFields,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] Guid? OrganizationId,
        [FromQuery] bool? unlinkedOnly,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // The parameter is overwritten with the helper's result, so the query gets the resolved
        // organization, not necessarily the raw query-string value.
        OrganizationId = await ControllerBaseExtensions.ResolveOrganizationIdAsync(this, _currentOrg, OrganizationId, cancellationToken);

        // Omitted values fall back to unlinkedOnly false, page 1 and page size 10, so a bare GET
        // returns the first ten plans; both searchField and searchFields are passed through
        // unchanged.
        var result = await _sender.Send(new GetPlansQuery(
            payerId, status, 
            search, searchField, searchFields,
            sortBy, sortOrder, OrganizationId, unlinkedOnly ?? false, pageNumber ?? 1, pageSize ?? 10), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Gets a single plan by ID with full details.
    /// </summary>
    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(PlanDetailDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PlanDetailDto>> GetPlan(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetPlanDetailQuery(id), cancellationToken);
        // Only NotFound becomes 404; every other failure status becomes a 400 with fixed text, and
        // the handler's own errors are not returned.
        if (result.IsSuccess)
            return Ok(result.Value);
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Plan not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    /// <summary>
    /// Creates a new plan within the current user's organization.
    /// </summary>
    [HttpPost]
    [ProducesResponseType(typeof(Guid), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<Guid>> CreatePlan([FromBody] CreatePlanRequest request, CancellationToken cancellationToken)
    {
        // Checked before the command is built, so a caller without an organization gets 403 and no
        // plan is created.
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (!orgId.HasValue)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

        // The organization ID comes from the caller's context, not the body, and a missing Status
        // defaults to Active here, unlike update, which passes Status through as given.
        var result = await _sender.Send(new CreatePlanCommand(
            request.PayerId,
            request.PlanName,
            request.State,
            request.Aliases,
            request.PlanIdPrefix,
            request.PlanCategory,
            request.PlanType,
            request.PlanProduct,
            request.PlanFunding,
            request.OonBenefits,
            request.TypicalCopay,
            request.PlanResponsibilityPct,
            request.PatientResponsibilityPct,
            request.TypicalDeductible,
            request.OopMax,
            request.NsaEligible,
            request.NsaCategory,
            request.TimelyFilingInitialDays,
            request.TimelyFilingResubmissionDays,
            request.TimelyFilingAppealDays,
            orgId.Value,
            request.Status ?? PayerStatus.Active), cancellationToken);
        if (result.IsSuccess)
        {
            // Contextual message: include the plan name in the success response for better UX clarity.
            HttpContext.Items["ApiResponse.Message"] = $"Plan with name '{request.PlanName}' created successfully.";
            // Returns 201 with a Location header built from GetPlan and the new ID, and the new
            // Guid as the body.
            return CreatedAtAction(nameof(GetPlan), new { id = result.Value }, result.Value);
        }
        // Any failure other than NotFound, validation or not, returns the handler's
        // ValidationErrors as the 400 body, which can be an empty list.
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Plan not found.")
            : BadRequest(result.ValidationErrors);
    }

    /// <summary>
    /// Updates an existing plan within the current user's organization.
    /// </summary>
    [HttpPut("{id:guid}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdatePlan(Guid id, [FromBody] UpdatePlanRequest request, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (!orgId.HasValue)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

        // The plan ID comes from the route, so an ID in the body cannot redirect the update.
        var result = await _sender.Send(new UpdatePlanCommand(
            id,
            request.PayerId,
            request.PlanName,
            request.State,
            request.Aliases,
            request.PlanIdPrefix,
            request.PlanCategory,
            request.PlanType,
            request.PlanProduct,
            request.PlanFunding,
            request.OonBenefits,
            request.TypicalCopay,
            request.PlanResponsibilityPct,
            request.PatientResponsibilityPct,
            request.TypicalDeductible,
            request.OopMax,
            request.NsaEligible,
            request.NsaCategory,
            request.TimelyFilingInitialDays,
            request.TimelyFilingResubmissionDays,
            request.TimelyFilingAppealDays,
            request.Status,
            orgId.Value), cancellationToken);
        // The success message uses the name from the request body, not a value read back from the
        // stored plan.
        if (result.IsSuccess)
        {
            // Contextual message: include the plan name in the success response for better UX clarity.
            HttpContext.Items["ApiResponse.Message"] = $"Plan with name '{request.PlanName}' updated successfully.";
            return Ok();
        }
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Plan not found.")
            : BadRequest(result.ValidationErrors);
    }

    /// <summary>
    /// Deletes a plan by ID. Returns a conflict when the plan cannot be deleted because it is in use.
    /// </summary>
    [HttpDelete("{id:guid}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<IActionResult> DeletePlan(Guid id, CancellationToken cancellationToken)
    {
        // No organization ID is passed, unlike create and update.
        var result = await _sender.Send(new DeletePlanCommand(id), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Plan deleted successfully.";
            return Ok();
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Plan not found.");
        // A conflict reports the handler's first error, falling back to the fixed text when Errors
        // is empty.
        if (result.Status == Ardalis.Result.ResultStatus.Conflict)
            return ControllerResponseHelpers.ConflictWithDetail(result.Errors.FirstOrDefault() ?? "Plan cannot be deleted because it is in use.");
        return ControllerResponseHelpers.BadRequestWithDetail("Invalid request or plan cannot be deleted.");
    }

    /// <summary>
    /// Deletes multiple plans. Returns a bad request listing the IDs that could not be deleted.
    /// </summary>
    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        // Plans are deleted one at a time in list order; a failure is recorded and the loop goes
        // on, and earlier successful deletes are not undone. For IDs a, b, c where only b fails, a
        // and c are deleted and the response is 400 "Failed to delete b.".
        var errors = new List<string>();
        foreach (var id in request.Ids)
        {
            var result = await _sender.Send(new DeletePlanCommand(id), cancellationToken);
            if (!result.IsSuccess)
                errors.Add($"Failed to delete {id}.");
        }
        // Reaching the success path means no delete failed, so request.Ids.Count equals the number
        // removed; an empty list sends no commands and reports "0 record(s) deleted
        // successfully.".
        if (errors.Count > 0)
            return ControllerResponseHelpers.BadRequestWithDetail(string.Join(" ", errors));
        // Contextual message: include the bulk deletion success context in the success response for better UX clarity.
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

     /// <summary>
    /// Download the latest Excel template for bulk import of plans.
    /// </summary>
    [HttpGet("templates/import")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        // The template is fetched by import type Plans, and its content, content type and file
        // name go straight into the download response.
        var template = await _sender.Send(new GetBulkImportTemplateQuery(SettingsImportType.Plans), cancellationToken);
        return File(template.Content, template.ContentType, template.FileName);
    }

    /// <summary>
    /// Upload an Excel file to bulk import plans into the current user's organization.
    /// Uses the layout defined in the latest template (download via GET api/plans/templates/import).
    /// </summary>
    [HttpPost("import")]
    [ProducesResponseType(typeof(BulkImportResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<BulkImportResult>> BulkImport(IFormFile file, CancellationToken cancellationToken)
    {
        // Rejected before the organization lookup, so an empty upload gets 400 even for a caller
        // who would otherwise get 403.
        if (file == null || file.Length == 0)
            return BadRequest("No file or empty file.");
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (!orgId.HasValue)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");
        // The upload is buffered in memory, and await using disposes the buffer only after Send
        // has returned, so the handler must finish reading it within that call.
        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        // CopyToAsync leaves the position at the end; without resetting it to 0 the handler would
        // read no bytes.
        ms.Position = 0;
        // When the upload has no file name, "upload.xlsx" is passed instead.
        var result = await _sender.Send(new BulkImportSettingsCommand(SettingsImportType.Plans, orgId.Value, ms, file.FileName ?? "upload.xlsx"), cancellationToken);
        // Handler errors are joined with "; ", so errors "Row 3: x" and "Row 5: y" end the detail
        // with "re-upload: Row 3: x; Row 5: y"; with no errors listed only "Import failed." is
        // sent.
        if (!result.Success)
            return ControllerResponseHelpers.BadRequestWithDetail(
                result.Errors.Count > 0
                    ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors)
                    : "Import failed.");
        // Contextual message: include the imported count in the success response, since bulk import success is different from typical create/update success messages.
        HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} plans imported successfully.";
        // The full import result goes back as the body, while the message reports only
        // RowsImported.
        return Ok(result);
    }
}
