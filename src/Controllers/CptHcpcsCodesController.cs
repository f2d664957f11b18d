/*
 * Exposes authorized HTTP endpoints for CPT/HCPCS codes under api/CptHcpcsCodes. Each action wraps
 * its inputs in a MediatR query or command and turns the reply into a status code. Unlike the
 * bundling/reduction rules controller, the delete actions here do not inspect what the delete
 * command returns. The import endpoints reuse the settings bulk-import pipeline, selected by the
 * CptHcpcsCodes import type.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MeldaLix.Api.Infrastructure;
using MeldaLix.Api.Models;
using MeldaLix.Application.CptHcpcsCodes.Commands.CreateCptHcpcsCode;
using MeldaLix.Application.CptHcpcsCodes.Commands.DeleteCptHcpcsCode;
using MeldaLix.Application.CptHcpcsCodes.Commands.UpdateCptHcpcsCode;
using MeldaLix.Application.CptHcpcsCodes.Queries.GetCptHcpcsCodeById;
using MeldaLix.Application.CptHcpcsCodes.Queries.GetCptHcpcsCodes;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class CptHcpcsCodesController : ControllerBase
{
    private readonly ISender _sender;
    /// <summary>
    /// Only BulkImport uses this, to get the caller's organization.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public CptHcpcsCodesController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<CptHcpcsCodeDto>), 200)]
    public async Task<ActionResult<PaginatedList<CptHcpcsCodeDto>>> GetCptHcpcsCodes(
        [FromQuery] string? code,
        [FromQuery] CptHcpcsCodeType? codeType,
        [FromQuery] bool? isActive,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? searchFields,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterCode,
        [FromQuery] string? filterShortDescription,
        [FromQuery] CptHcpcsCodeType? filterCodeType,
        [FromQuery] bool? filterIsAddOn,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // The plain filters (code, codeType, isActive) and the filter-prefixed ones are forwarded
        // as separate arguments. Paging defaults to page 1 and size 10 when omitted.
        var result = await _sender.Send(new GetCptHcpcsCodesQuery(
            code, codeType, isActive, search, searchField, searchFields, sortBy, sortOrder,
            filterCode, filterShortDescription, filterCodeType, filterIsAddOn, pageNumber ?? 1, pageSize ?? 10), cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(CptHcpcsCodeDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<CptHcpcsCodeDto>> GetCptHcpcsCodeById(Guid id, CancellationToken cancellationToken)
    {
        // The query result is returned as-is in a 200.
        var result = await _sender.Send(new GetCptHcpcsCodeByIdQuery(id), cancellationToken);
        return Ok(result);
    }

    [HttpPost]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<Guid>> CreateCptHcpcsCode([FromBody] CreateCptHcpcsCodeCommand command, CancellationToken cancellationToken)
    {
        var id = await _sender.Send(command, cancellationToken);
        // Answers 201 with the new id in the body and a Location header pointing at
        // GetCptHcpcsCodeById for that id.
        return CreatedAtAction(nameof(GetCptHcpcsCodeById), new { id }, id);
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> UpdateCptHcpcsCode(Guid id, [FromBody] UpdateCptHcpcsCodeCommand command, CancellationToken cancellationToken)
    {
        // The route id overwrites the body's Id before sending, so the URL picks the code to
        // update.
        await _sender.Send(command with { Id = id }, cancellationToken);
        return NoContent();
    }

    [HttpDelete("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> DeleteCptHcpcsCode(Guid id, CancellationToken cancellationToken)
    {
        // The command's outcome is not examined; once Send completes the action answers 204.
        await _sender.Send(new DeleteCptHcpcsCodeCommand(id), cancellationToken);
        return NoContent();
    }

    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        // Deletes run one after another with the same token, one command per id. If a Send throws,
        // the loop stops there, and this action does not reverse the deletions already made.
        foreach (var id in request.Ids)
            await _sender.Send(new DeleteCptHcpcsCodeCommand(id), cancellationToken);
        // The reported count is the number of ids submitted. The message travels in
        // HttpContext.Items because Ok() has no body.
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    [HttpGet("templates/import")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        // The template comes from the shared settings query, keyed to the CptHcpcsCodes import
        // type.
        var result = await _sender.Send(new GetBulkImportTemplateQuery(SettingsImportType.CptHcpcsCodes), cancellationToken);
        return File(result.Content, result.ContentType, result.FileName);
    }

    [HttpPost("import")]
    [ProducesResponseType(typeof(BulkImportResult), 200)]
    [ProducesResponseType(400)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<BulkImportResult>> BulkImport(IFormFile file, CancellationToken cancellationToken)
    {
        // An absent or zero-length upload is rejected before any organization lookup.
        if (file == null || file.Length == 0)
            return ControllerResponseHelpers.BadRequestWithDetail("No file or empty file.");
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // A missing organization id stops the import, since the command needs a concrete value.
        if (orgId == null)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");
        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        // The buffer is rewound after copying so the handler reads from the first byte.
        ms.Position = 0;
        // The file name falls back to upload.xlsx when the upload has none.
        var result = await _sender.Send(new MeldaLix.Application.Settings.Commands.BulkImport.BulkImportSettingsCommand(
            SettingsImportType.CptHcpcsCodes, orgId.Value, ms, file.FileName ?? "upload.xlsx"), cancellationToken);
        // Handler errors are joined with "; " into a single 400 detail, or "Import failed." is
        // sent when none are listed.
        if (!result.Success)
            return ControllerResponseHelpers.BadRequestWithDetail(
                result.Errors.Count > 0
                    ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors)
                    : "Import failed.");
        // The imported row count goes into the success message, and the result object is returned
        // as the body.
        HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} CPT/HCPCS codes imported successfully.";
        return Ok(result);
    }
}
