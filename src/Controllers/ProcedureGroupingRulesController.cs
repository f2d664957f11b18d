/*
 * Exposes HTTP endpoints for procedure grouping rules by turning each request into a MediatR query
 * or command and sending it through the injected ISender. Apart from that sender and the
 * organization provider, the controller keeps no state. Bulk delete sends one delete command per
 * id, in order. Import checks the upload, resolves the current organization, buffers the file in
 * memory and hands it to the shared settings bulk-import command. A failed import becomes a 400
 * whose detail joins the reported errors.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.ProcedureGroupingRules.Commands.CreateProcedureGroupingRule;
using MeldaLix.Application.ProcedureGroupingRules.Commands.DeleteProcedureGroupingRule;
using MeldaLix.Application.ProcedureGroupingRules.Commands.UpdateProcedureGroupingRule;
using MeldaLix.Application.ProcedureGroupingRules.Queries.GetProcedureGroupingRules;
using MeldaLix.Application.ProcedureGroupingRules.Queries.GetProcedureGroupingRuleById;
using MeldaLix.Application.Settings.Commands.BulkImport;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Api.Infrastructure;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.IO;
using MeldaLix.Api.Models;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class ProcedureGroupingRulesController : ControllerBase
{
    private readonly ISender _sender;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public ProcedureGroupingRulesController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    [HttpGet]
    [ProducesResponseType(typeof(MeldaLix.Application.Common.Models.PaginatedList<ProcedureGroupingRuleDto>), 200)]
    public async Task<ActionResult<MeldaLix.Application.Common.Models.PaginatedList<ProcedureGroupingRuleDto>>> GetProcedureGroupingRules(
        [FromQuery] string? groupCode,
        [FromQuery] string? cptHcpcsCode,
        [FromQuery] bool? isActive,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterGroupCode,
        [FromQuery] string? filterGroupName,
        [FromQuery] string? filterCptHcpcsCode,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // Missing paging values fall back to page 1 with 10 rows, so ?pageSize=25 alone yields
        // page 1 of 25 rows; every filter and sort value is passed through as received, including
        // null.
        var query = new GetProcedureGroupingRulesQuery(
            groupCode, cptHcpcsCode, isActive, search, searchField, sortBy, sortOrder,
            filterGroupCode, filterGroupName, filterCptHcpcsCode,
            pageNumber ?? 1, pageSize ?? 10);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// The guid constraint means a non-GUID id segment does not match this action at all.
    /// </summary>
    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(ProcedureGroupingRuleDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ProcedureGroupingRuleDto>> GetProcedureGroupingRuleById(
        Guid id,
        CancellationToken cancellationToken)
    {
        var query = new GetProcedureGroupingRuleByIdQuery(id);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    [HttpPost]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<Guid>> CreateProcedureGroupingRule(
        [FromBody] CreateProcedureGroupingRuleCommand command,
        CancellationToken cancellationToken)
    {
        var id = await _sender.Send(command, cancellationToken);
        // Returns 201 with the new id as the body and a Location header built from
        // GetProcedureGroupingRuleById and that id.
        return CreatedAtAction(nameof(GetProcedureGroupingRuleById), new { id }, id);
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> UpdateProcedureGroupingRule(
        Guid id,
        [FromBody] UpdateProcedureGroupingRuleCommand command,
        CancellationToken cancellationToken)
    {
        // The with-expression copies the record and replaces its Id with the route value, so the
        // path id wins over any Id sent in the body.
        await _sender.Send(command with { Id = id }, cancellationToken);
        return NoContent();
    }

    [HttpDelete("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> DeleteProcedureGroupingRule(Guid id, CancellationToken cancellationToken)
    {
        await _sender.Send(new DeleteProcedureGroupingRuleCommand(id), cancellationToken);
        return NoContent();
    }

    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        // Deletes run one at a time; if a send throws, the exception leaves the loop and the
        // remaining ids are not sent.
        foreach (var id in request.Ids)
            await _sender.Send(new DeleteProcedureGroupingRuleCommand(id), cancellationToken);
        // The count is the number of ids requested; the message is stored in the request's Items
        // under ApiResponse.Message for code later in the same request.
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    [HttpGet("templates/import")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        // The template comes from the shared settings query keyed by the ProcedureGroupingRules
        // import type, and File sends its bytes as a download with the template's name and content
        // type.
        var template = await _sender.Send(new GetBulkImportTemplateQuery(SettingsImportType.ProcedureGroupingRules), cancellationToken);
        return File(template.Content, template.ContentType, template.FileName);
    }

    [HttpPost("import")]
    [ProducesResponseType(typeof(BulkImportResult), 200)]
    [ProducesResponseType(400)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<BulkImportResult>> BulkImport(IFormFile? file, CancellationToken cancellationToken)
    {
        // A missing or zero-length upload is rejected before the organization lookup.
        if (file is null || file.Length == 0)
            return ControllerResponseHelpers.BadRequestWithDetail("No file or empty file.");
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // Import needs an organization id because the command is scoped to it.
        if (orgId is null)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");
        // The upload is copied into a seekable in-memory buffer that the command reads.
        var ms = new MemoryStream();
        try
        {
            await file.CopyToAsync(ms, cancellationToken);
            // CopyToAsync leaves the position at the end, so without this reset the command would
            // read an empty stream.
            ms.Position = 0;
            // A null file name falls back to upload.xlsx.
            var result = await _sender.Send(new BulkImportSettingsCommand(SettingsImportType.ProcedureGroupingRules, orgId.Value, ms, file.FileName ?? "upload.xlsx"), cancellationToken);
            // Errors are joined with "; ", so ["Row 2: bad code", "Row 5: missing name"] becomes
            // one detail string after the fixed prefix.
            if (!result.Success)
                return ControllerResponseHelpers.BadRequestWithDetail(
                    result.Errors.Count > 0
                        ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors)
                        : "Import failed.");
            HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} procedure grouping rules imported successfully.";
            return Ok(result);
        }
        finally
        {
            // The finally block disposes the buffer on success, on the early failure return and
            // when an exception is thrown.
            await ms.DisposeAsync();
        }
    }
}
