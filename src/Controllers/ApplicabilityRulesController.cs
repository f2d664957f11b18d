/*
 * Serves HTTP endpoints for applicability rules, mapping each request onto a MediatR query or
 * command sent through the injected sender. Create, update, delete, bulk delete and import leave a
 * success message in the request's Items dictionary when they succeed. Delete reads a
 * status-bearing result and maps it to 204, 404, 409 or 400, and bulk delete sends the same
 * command once per id while collecting failures. Import checks the upload, needs an organization
 * id from the provider, buffers the file in memory and reports the import result or its errors.
 */
using MeldaLix.Api.Infrastructure;
using MeldaLix.Api.Models;
using MeldaLix.Application.ApplicabilityRules.Commands.CreateApplicabilityRule;
using MeldaLix.Application.ApplicabilityRules.Commands.DeleteApplicabilityRule;
using MeldaLix.Application.ApplicabilityRules.Commands.UpdateApplicabilityRule;
using MeldaLix.Application.ApplicabilityRules.Queries.GetApplicabilityRuleById;
using MeldaLix.Application.ApplicabilityRules.Queries.GetApplicabilityRules;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MeldaLix.Application.Settings.Commands.BulkImport;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// The [controller] token takes the route from the class name, giving api/ApplicabilityRules, and
/// every action requires an authenticated caller.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class ApplicabilityRulesController : ControllerBase
{
    private readonly ISender _sender;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public ApplicabilityRulesController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<ApplicabilityRuleDto>), 200)]
    public async Task<ActionResult<PaginatedList<ApplicabilityRuleDto>>> GetApplicabilityRules(
        [FromQuery] ApplicabilityPayerCategory? payerCategory,
        [FromQuery] bool? isActive,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? searchFields,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterDisplayName,
        [FromQuery] string? filterResponsiblePayerEntityType,
        [FromQuery] PlanCategory? filterResponsiblePlanType,
        [FromQuery] ApplicabilityFeeScheduleApplied? filterFeeScheduleApplied,
        [FromQuery] string? filterCreatedBy,
        [FromQuery] DateTime? filterCreatedFrom,
        [FromQuery] DateTime? filterCreatedTo,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // Absent paging values default to page 1 and 10 rows. Filters are passed by position, so
        // their order must match the query's constructor parameters.
        var query = new GetApplicabilityRulesQuery(
            payerCategory, isActive, search, searchField, searchFields, sortBy, sortOrder,
            filterDisplayName, filterResponsiblePayerEntityType, filterResponsiblePlanType,
            filterFeeScheduleApplied, filterCreatedBy, filterCreatedFrom, filterCreatedTo,
            pageNumber ?? 1,
            pageSize ?? 10);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(ApplicabilityRuleDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ApplicabilityRuleDto>> GetApplicabilityRuleById(Guid id, CancellationToken cancellationToken)
    {
        var query = new GetApplicabilityRuleByIdQuery(id);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    [HttpPost]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<Guid>> CreateApplicabilityRule(
        [FromBody] CreateApplicabilityRuleCommand command,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(command, cancellationToken);
        // The message is set only after Send returns, so a create that throws leaves it unset.
        HttpContext.Items["ApiResponse.Message"] = "Applicability rule created successfully.";
        return CreatedAtAction(nameof(GetApplicabilityRuleById), new { id = result }, result);
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> UpdateApplicabilityRule(
        Guid id,
        [FromBody] UpdateApplicabilityRuleCommand command,
        CancellationToken cancellationToken)
    {
        // The route id replaces any Id in the body through the record with-expression, so the path
        // decides which rule is updated.
        await _sender.Send(command with { Id = id }, cancellationToken);
        HttpContext.Items["ApiResponse.Message"] = "Applicability rule updated successfully.";
        return NoContent();
    }

    [HttpDelete("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> DeleteApplicabilityRule(Guid id, CancellationToken cancellationToken)
    {
        var command = new DeleteApplicabilityRuleCommand(id);
        var result = await _sender.Send(command, cancellationToken);
        // Statuses are checked in order. Success gives 204 and NotFound gives 404. Conflict gives
        // 409 with the handler's first error, or a fixed in-use message when there is none. Any
        // other status falls through to a generic 400.
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Applicability rule deleted successfully.";
            return NoContent();
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Applicability rule not found.");
        if (result.Status == Ardalis.Result.ResultStatus.Conflict)
            return ControllerResponseHelpers.ConflictWithDetail(result.Errors.FirstOrDefault() ?? "Applicability rule cannot be deleted because it is in use.");
        return ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        // Unlike single delete, statuses are not told apart here. Every unsuccessful result adds
        // one message and the loop keeps going, so rules deleted elsewhere in the list stay
        // deleted even when the response is 400.
        var errors = new List<string>();
        foreach (var id in request.Ids)
            if (!(await _sender.Send(new DeleteApplicabilityRuleCommand(id), cancellationToken)).IsSuccess)
                errors.Add($"Failed to delete {id}.");
        // Messages are joined by single spaces, so failures for ids A and B give "Failed to delete
        // A. Failed to delete B.".
        if (errors.Count > 0)
            return ControllerResponseHelpers.BadRequestWithDetail(string.Join(" ", errors));
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    [HttpGet("templates/import")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        // Asks for the ApplicabilityRules template and returns its bytes as a file download, using
        // the content type and file name the query supplies.
        var template = await _sender.Send(
            new GetBulkImportTemplateQuery(SettingsImportType.ApplicabilityRules),
            cancellationToken);
        return File(template.Content, template.ContentType, template.FileName);
    }

    [HttpPost("import")]
    [ProducesResponseType(typeof(BulkImportResult), 200)]
    [ProducesResponseType(400)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<BulkImportResult>> BulkImport(IFormFile file, CancellationToken cancellationToken)
    {
        if (file == null || file.Length == 0)
            return ControllerResponseHelpers.BadRequestWithDetail("No file or empty file.");

        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // Without an organization id the import is refused as forbidden, because the command needs
        // orgId.Value.
        if (orgId == null)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

        // The buffer is disposed when this action returns, after Send has completed. Position is
        // reset to 0 because CopyToAsync leaves it at the end.
        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        ms.Position = 0;
        // The command carries the in-memory stream and the upload's file name, or upload.xlsx when
        // there is none.
        var command = new BulkImportSettingsCommand(
            SettingsImportType.ApplicabilityRules,
            orgId.Value,
            ms,
            file.FileName ?? "upload.xlsx");
        var result = await _sender.Send(command, cancellationToken);
        // A failed import returns 400 with the errors joined by "; ", or only "Import failed."
        // when the list is empty. On success the message reports RowsImported.
        if (!result.Success)
        {
            return ControllerResponseHelpers.BadRequestWithDetail(
                result.Errors.Count > 0
                    ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors)
                    : "Import failed.");
        }
        HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} applicability rules imported successfully.";
        return Ok(result);
    }
}
