/*
 * Serves HTTP endpoints for ICD code records under api/IcdCodes, and every action requires an
 * authenticated caller. Each action turns route, query, body or form input into a MediatR request
 * and sends it through the injected ISender, leaving lookup, validation and persistence to the
 * handlers. Bulk delete and import also store a success message in HttpContext.Items under the key
 * ApiResponse.Message. Import checks for a non-empty file and a current organization first, and
 * only then buffers the upload and sends it.
 */
using MeldaLix.Api.Infrastructure;
using MeldaLix.Api.Models;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.IcdCodes.Commands.CreateIcdCode;
using MeldaLix.Application.IcdCodes.Commands.DeleteIcdCode;
using MeldaLix.Application.IcdCodes.Commands.UpdateIcdCode;
using MeldaLix.Application.IcdCodes.Queries.GetIcdCodes;
using MeldaLix.Application.IcdCodes.Queries.GetIcdCodeById;
using MeldaLix.Application.Settings.Commands.BulkImport;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class IcdCodesController : ControllerBase
{
    private readonly ISender _sender;
    /// <summary>
    /// Only the import action uses this, to get the organization that imported rows belong to.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public IcdCodesController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<IcdCodeDto>), 200)]
    public async Task<ActionResult<PaginatedList<IcdCodeDto>>> GetIcdCodes(
        [FromQuery] string? code,
        [FromQuery] string? version,
        [FromQuery] bool? isActive,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterCode,
        [FromQuery] string? filterDescription,
        [FromQuery] string? filterVersion,
        [FromQuery] bool? filterIsBillable,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // Missing paging values default to page 1 with 10 items, so a request with neither value
        // gets the first ten rows. The other filters are passed on unchanged, including nulls.
        var query = new GetIcdCodesQuery(
            code,
            version,
            isActive,
            search,
            searchField,
            sortBy,
            sortOrder,
            filterCode,
            filterDescription,
            filterVersion,
            filterIsBillable,
            pageNumber ?? 1,
            pageSize ?? 10);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(IcdCodeDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<IcdCodeDto>> GetIcdCodeById(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetIcdCodeByIdQuery(id), cancellationToken);
        return Ok(result);
    }

    [HttpPost]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<Guid>> CreateIcdCode(
        [FromBody] CreateIcdCodeCommand command,
        CancellationToken cancellationToken)
    {
        var id = await _sender.Send(command, cancellationToken);
        // Answers 201 with a Location that points at GetIcdCodeById for the new id, and puts the
        // id itself in the body.
        return CreatedAtAction(nameof(GetIcdCodeById), new { id }, id);
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> UpdateIcdCode(Guid id, [FromBody] UpdateIcdCodeCommand command, CancellationToken cancellationToken)
    {
        // The with expression copies the command and replaces Id with the route value, so any Id
        // in the body is ignored.
        await _sender.Send(command with { Id = id }, cancellationToken);
        return NoContent();
    }

    [HttpDelete("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> DeleteIcdCode(Guid id, CancellationToken cancellationToken)
    {
        await _sender.Send(new DeleteIcdCodeCommand(id), cancellationToken);
        return NoContent();
    }

    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        // Ids are deleted one at a time, in order. If one send throws, the earlier deletes have
        // already been sent and the later ones are not. A repeated id is sent twice.
        foreach (var id in request.Ids)
        {
            await _sender.Send(new DeleteIcdCodeCommand(id), cancellationToken);
        }

        // The count is the number of ids submitted, duplicates included, not a count returned by
        // the handlers.
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    [HttpGet("templates/import")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetBulkImportTemplateQuery(SettingsImportType.IcdCodes), cancellationToken);
        return File(result.Content, result.ContentType, result.FileName);
    }

    [HttpPost("import")]
    [ProducesResponseType(typeof(BulkImportResult), 200)]
    [ProducesResponseType(400)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<BulkImportResult>> BulkImport(
        IFormFile file,
        CancellationToken cancellationToken)
    {
        // A missing or zero-length upload is rejected before the organization lookup.
        if (file == null || file.Length == 0)
        {
            return ControllerResponseHelpers.BadRequestWithDetail("No file or empty file.");
        }

        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (!orgId.HasValue)
        {
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");
        }

        // Copying into memory gives the handler a seekable stream. The position must be reset to
        // 0, or reads would start at the end of the copied data. The stream is disposed when the
        // action returns, after the send has finished.
        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        ms.Position = 0;

        var result = await _sender.Send(
            new BulkImportSettingsCommand(
                SettingsImportType.IcdCodes,
                orgId.Value,
                ms,
                file.FileName ?? "upload.xlsx"),
            cancellationToken);

        if (!result.Success)
        {
            // Handler errors are joined with "; ", so errors A and B give "…re-upload: A; B".
            var detail = result.Errors.Count > 0
                ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors)
                : "Import failed.";
            return ControllerResponseHelpers.BadRequestWithDetail(detail);
        }

        HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} ICD codes imported successfully.";
        return Ok(result);
    }
}
