/*
 * Exposes authorized HTTP endpoints for bundling/reduction rules under api/BundlingReductionRules.
 * Each action builds a MediatR query or command and hands it to the injected sender, so querying,
 * storage and validation happen in the handlers. The actions here only turn replies into HTTP
 * responses. Single and bulk deletes read the returned Result status to choose 204, 404, 409 or
 * 400. The import action first resolves the caller's organization and buffers the upload in memory
 * before sending it on.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MeldaLix.Api.Infrastructure;
using MeldaLix.Api.Models;
using MeldaLix.Application.BundlingReductionRules.Commands.CreateBundlingReductionRule;
using MeldaLix.Application.BundlingReductionRules.Commands.DeleteBundlingReductionRule;
using MeldaLix.Application.BundlingReductionRules.Commands.UpdateBundlingReductionRule;
using MeldaLix.Application.BundlingReductionRules.Queries.GetBundlingReductionRuleById;
using MeldaLix.Application.BundlingReductionRules.Queries.GetBundlingReductionRules;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class BundlingReductionRulesController : ControllerBase
{
    /// <summary>
    /// Carries every query and command built by the actions below.
    /// </summary>
    private readonly ISender _sender;
    /// <summary>
    /// Only BulkImport uses this, to tie imported rows to the caller's organization.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public BundlingReductionRulesController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<BundlingReductionRuleDto>), 200)]
    public async Task<ActionResult<PaginatedList<BundlingReductionRuleDto>>> GetBundlingReductionRules(
        [FromQuery] string? primaryCptCode,
        [FromQuery] string? secondaryCptCode,
        [FromQuery] BundlingReductionRuleType? ruleType,
        [FromQuery] bool? isActive,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? searchFields,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterCreatedBy,
        [FromQuery] DateTime? filterCreatedFrom,
        [FromQuery] DateTime? filterCreatedTo,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // Every filter is passed through unchanged. Only paging gets defaults, so a request with
        // no pageNumber or pageSize asks for page 1 with 10 rows.
        var result = await _sender.Send(new GetBundlingReductionRulesQuery(
            primaryCptCode, secondaryCptCode, ruleType, isActive,
            search, searchField, searchFields, sortBy, sortOrder,
            filterCreatedBy, filterCreatedFrom, filterCreatedTo, pageNumber ?? 1, pageSize ?? 10), cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(BundlingReductionRuleDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<BundlingReductionRuleDto>> GetBundlingReductionRuleById(Guid id, CancellationToken cancellationToken)
    {
        // Whatever the query yields is wrapped in a 200 as-is.
        var result = await _sender.Send(new GetBundlingReductionRuleByIdQuery(id), cancellationToken);
        return Ok(result);
    }

    [HttpPost]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<Guid>> CreateBundlingReductionRule([FromBody] CreateBundlingReductionRuleCommand command, CancellationToken cancellationToken)
    {
        var id = await _sender.Send(command, cancellationToken);
        // Answers 201 with the new id as the body and a Location header built from the
        // GetBundlingReductionRuleById route for that id.
        return CreatedAtAction(nameof(GetBundlingReductionRuleById), new { id }, id);
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> UpdateBundlingReductionRule(Guid id, [FromBody] UpdateBundlingReductionRuleCommand command, CancellationToken cancellationToken)
    {
        // The route id replaces any Id sent in the body, so the URL alone decides which rule is
        // updated.
        await _sender.Send(command with { Id = id }, cancellationToken);
        return NoContent();
    }

    [HttpDelete("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> DeleteBundlingReductionRule(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new DeleteBundlingReductionRuleCommand(id), cancellationToken);
        if (result.IsSuccess)
            return NoContent();
        // Non-success statuses are checked in order. NotFound gives 404, and Conflict gives 409
        // with the handler's first error text or a fallback. Any other status gives a generic 400.
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Bundling reduction rule not found.");
        if (result.Status == Ardalis.Result.ResultStatus.Conflict)
            return ControllerResponseHelpers.ConflictWithDetail(result.Errors.FirstOrDefault() ?? "Bundling reduction rule cannot be deleted because it is in use.");
        return ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        var errors = new List<string>();
        // Ids are deleted one at a time, and a failed delete does not stop the loop. For ids [a,
        // b, c] where only b fails, a and c are still sent for deletion, and the response is a 400
        // naming b.
        foreach (var id in request.Ids)
            if (!(await _sender.Send(new DeleteBundlingReductionRuleCommand(id), cancellationToken)).IsSuccess)
                errors.Add($"Failed to delete {id}.");
        if (errors.Count > 0)
            return ControllerResponseHelpers.BadRequestWithDetail(string.Join(" ", errors));
        // Ok() carries no body, so the success count is left in HttpContext.Items under this key.
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    [HttpGet("templates/import")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        // The download is whatever the settings template query builds for the bundling/reduction
        // import type, sent with the handler's content type and file name.
        var result = await _sender.Send(new GetBulkImportTemplateQuery(SettingsImportType.BundlingReductionRules), cancellationToken);
        return File(result.Content, result.ContentType, result.FileName);
    }

    [HttpPost("import")]
    [ProducesResponseType(typeof(BulkImportResult), 200)]
    [ProducesResponseType(400)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<BulkImportResult>> BulkImport(IFormFile file, CancellationToken cancellationToken)
    {
        // An absent or zero-length upload is rejected before the organization is looked up.
        if (file == null || file.Length == 0)
            return ControllerResponseHelpers.BadRequestWithDetail("No file or empty file.");
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // Without an organization the import is refused, because the command needs a concrete
        // organization id.
        if (orgId == null)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");
        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        // The copy left the buffer positioned at its end, so it is rewound before the import
        // handler reads it. The await using disposes the buffer when the action returns.
        ms.Position = 0;
        // The file name falls back to upload.xlsx when the upload has none.
        var result = await _sender.Send(new MeldaLix.Application.Settings.Commands.BulkImport.BulkImportSettingsCommand(
            SettingsImportType.BundlingReductionRules, orgId.Value, ms, file.FileName ?? "upload.xlsx"), cancellationToken);
        // On failure, all handler errors are joined with "; " into one 400 detail. If the handler
        // lists no errors, only "Import failed." is sent.
        if (!result.Success)
            return ControllerResponseHelpers.BadRequestWithDetail(
                result.Errors.Count > 0
                    ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors)
                    : "Import failed.");
        // RowsImported feeds the success message, and the full BulkImportResult is also returned
        // as the body.
        HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} bundling/reduction rules imported successfully.";
        return Ok(result);
    }
}
