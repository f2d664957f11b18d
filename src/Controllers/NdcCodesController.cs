/*
 * Exposes NDC code records over HTTP by wrapping each request in a MediatR query or command and
 * mapping its result to a status code. List, lookup, create, update, delete and bulk delete
 * forward directly to their handlers. The template download and bulk import reuse the shared
 * settings import pipeline, selected by the NdcCodes import type. Only bulk import asks for the
 * current organization, which scopes the imported rows.
 */
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.NdcCodes.Commands.CreateNdcCode;
using MeldaLix.Application.NdcCodes.Commands.DeleteNdcCode;
using MeldaLix.Application.NdcCodes.Commands.UpdateNdcCode;
using MeldaLix.Application.NdcCodes.Queries.GetNdcCodeById;
using MeldaLix.Application.NdcCodes.Queries.GetNdcCodes;
using MeldaLix.Application.Settings.Commands.BulkImport;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class NdcCodesController : ControllerBase
{
    /// <summary>
    /// Sends every query and command; the controller keeps no other state.
    /// </summary>
    private readonly ISender _sender;
    /// <summary>
    /// Consulted only during bulk import, where a missing organization ends the request.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public NdcCodesController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<NdcCodeDto>), 200)]
    public async Task<ActionResult<PaginatedList<NdcCodeDto>>> GetNdcCodes(
        [FromQuery] string? ndcCodeValue,
        [FromQuery] bool? isActive,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterNdcCodeValue,
        [FromQuery] string? filterDescription,
        [FromQuery] string? filterPackageSize,
        [FromQuery] string? filterUnitOfMeasure,
        [FromQuery] DateTime? filterEffectiveStartFrom,
        [FromQuery] DateTime? filterEffectiveStartTo,
        [FromQuery] DateTime? filterEffectiveEndFrom,
        [FromQuery] DateTime? filterEffectiveEndTo,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // Positional arguments must follow the query constructor's order exactly. Unset paging
        // becomes page 1 with 10 rows, so a request with no parameters yields the first ten
        // records.
        var query = new GetNdcCodesQuery(
            ndcCodeValue,
            isActive,
            search,
            searchField,
            sortBy,
            sortOrder,
            filterNdcCodeValue,
            filterDescription,
            filterPackageSize,
            filterUnitOfMeasure,
            filterEffectiveStartFrom,
            filterEffectiveStartTo,
            filterEffectiveEndFrom,
            filterEffectiveEndTo,
            pageNumber ?? 1,
            pageSize ?? 10);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(NdcCodeDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<NdcCodeDto>> GetNdcCodeById(Guid id, CancellationToken cancellationToken)
    {
        // The handler's result is returned as 200 without a null check here.
        var dto = await _sender.Send(new GetNdcCodeByIdQuery(id), cancellationToken);
        return Ok(dto);
    }

    [HttpPost]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<Guid>> CreateNdcCode(
        [FromBody] CreateNdcCodeCommand command,
        CancellationToken cancellationToken)
    {
        var id = await _sender.Send(command, cancellationToken);
        // Returns 201 whose Location header points at GetNdcCodeById for the new id, with the id
        // repeated as the body.
        return CreatedAtAction(nameof(GetNdcCodeById), new { id }, id);
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> UpdateNdcCode(
        Guid id,
        [FromBody] UpdateNdcCodeCommand command,
        CancellationToken cancellationToken)
    {
        // Copies the command with the route id replacing any body Id, so the URL always selects
        // the record to update.
        await _sender.Send(command with { Id = id }, cancellationToken);
        return NoContent();
    }

    [HttpDelete("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> DeleteNdcCode(Guid id, CancellationToken cancellationToken)
    {
        await _sender.Send(new DeleteNdcCodeCommand(id), cancellationToken);
        return NoContent();
    }

    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] Models.BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        // Each delete is awaited before the next is sent. An exception stops the loop, leaving
        // earlier deletes sent and later ones unsent.
        foreach (var id in request.Ids)
            await _sender.Send(new DeleteNdcCodeCommand(id), cancellationToken);
        // Reports how many ids were submitted, taken from the request rather than counted as
        // deletions succeed.
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    [HttpGet("templates/import")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        var template = await _sender.Send(new GetBulkImportTemplateQuery(SettingsImportType.NdcCodes), cancellationToken);
        return File(template.Content, template.ContentType, template.FileName);
    }

    [HttpPost("import")]
    [Consumes("multipart/form-data")]
    [ProducesResponseType(typeof(BulkImportResult), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<BulkImportResult>> BulkImport(IFormFile? file, CancellationToken cancellationToken)
    {
        // Empty or absent files fail fast with 400, ahead of the organization lookup.
        if (file is null || file.Length == 0)
            return ControllerResponseHelpers.BadRequestWithDetail("No file or empty file.");
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (!orgId.HasValue)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");
        // Buffers the whole upload in memory; disposal waits until the action returns, after the
        // import command has completed.
        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        // Copying leaves the position at the end, so it is reset to 0 for the handler to read from
        // the first byte.
        ms.Position = 0;
        // When the client sends no file name, "upload.xlsx" is passed on instead.
        var result = await _sender.Send(new BulkImportSettingsCommand(SettingsImportType.NdcCodes, orgId.Value, ms, file.FileName ?? "upload.xlsx"), cancellationToken);
        if (!result.Success)
            return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.Count > 0 ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors) : "Import failed.");
        HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} NDC codes imported successfully.";
        return Ok(result);
    }
}
