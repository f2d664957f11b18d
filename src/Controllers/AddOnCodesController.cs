/*
 * Exposes HTTP endpoints for add-on codes. Each action packs its inputs into a MediatR query or
 * command, hands it to the injected sender and turns the reply into an HTTP result. Listing,
 * lookup, create, update and delete pass straight through, and bulk delete sends one delete per id
 * in turn. The organization provider is used only by the spreadsheet import, which buffers the
 * upload in memory and sends it with the organization id.
 */
using MeldaLix.Api.Infrastructure;
using MeldaLix.Api.Models;
using MeldaLix.Application.AddOnCodes.Commands.CreateAddOnCode;
using MeldaLix.Application.AddOnCodes.Commands.DeleteAddOnCode;
using MeldaLix.Application.AddOnCodes.Commands.UpdateAddOnCode;
using MeldaLix.Application.AddOnCodes.Queries.GetAddOnCodeById;
using MeldaLix.Application.AddOnCodes.Queries.GetAddOnCodes;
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
/// Every action requires an authenticated caller, and routes sit under the fixed prefix
/// api/addon-codes rather than one taken from the class name.
/// </summary>
[ApiController]
[Route("api/addon-codes")]
[Authorize]
public class AddOnCodesController : ControllerBase
{
    private readonly ISender _sender;
    /// <summary>
    /// Only BulkImport reads this; no other action sends an organization id.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public AddOnCodesController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<AddOnCodeDto>), 200)]
    public async Task<ActionResult<PaginatedList<AddOnCodeDto>>> GetAddOnCodes(
        [FromQuery] string? code,
        [FromQuery] CptHcpcsCodeType? codeType,
        [FromQuery] bool? isActive,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? searchFields,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterShortDescription,
        [FromQuery] string? filterLongDescription,
        [FromQuery] DateTime? filterEffectiveStartFrom,
        [FromQuery] DateTime? filterEffectiveStartTo,
        [FromQuery] DateTime? filterEffectiveEndFrom,
        [FromQuery] DateTime? filterEffectiveEndTo,
        [FromQuery] string? filterCreatedBy,
        [FromQuery] DateTime? filterCreatedFrom,
        [FromQuery] DateTime? filterCreatedTo,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // Missing paging values fall back here, so a request with neither pageNumber nor pageSize
        // asks for page 1 with 10 items. Supplied values, including zero or negatives, are passed
        // on unchanged.
        var query = new GetAddOnCodesQuery(
            code, codeType, isActive, search, searchField, searchFields, sortBy, sortOrder,
            filterShortDescription, filterLongDescription,
            filterEffectiveStartFrom, filterEffectiveStartTo, filterEffectiveEndFrom, filterEffectiveEndTo,
            filterCreatedBy, filterCreatedFrom, filterCreatedTo,
            pageNumber ?? 1,
            pageSize ?? 10);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(AddOnCodeDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<AddOnCodeDto>> GetAddOnCodeById(Guid id, CancellationToken cancellationToken)
    {
        var query = new GetAddOnCodeByIdQuery(id);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    [HttpPost]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<Guid>> CreateAddOnCode(
        [FromBody] CreateAddOnCodeCommand command,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(command, cancellationToken);
        // Replies 201 with the new id as the body and a Location header built from the
        // GetAddOnCodeById route for that id.
        return CreatedAtAction(nameof(GetAddOnCodeById), new { id = result }, result);
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> UpdateAddOnCode(
        Guid id,
        [FromBody] UpdateAddOnCodeCommand command,
        CancellationToken cancellationToken)
    {
        // The with-expression copies the body command and sets Id from the route, so a body
        // carrying id A sent to /api/addon-codes/B updates B.
        await _sender.Send(command with { Id = id }, cancellationToken);
        return NoContent();
    }

    [HttpDelete("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> DeleteAddOnCode(Guid id, CancellationToken cancellationToken)
    {
        var command = new DeleteAddOnCodeCommand(id);
        await _sender.Send(command, cancellationToken);
        return NoContent();
    }

    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        // Deletes run one at a time in list order, and the outcome of each Send is not checked. If
        // a Send throws, the loop stops and deletes already sent stay done.
        foreach (var id in request.Ids)
            await _sender.Send(new DeleteAddOnCodeCommand(id), cancellationToken);
        // The count covers every requested id, so 3 ids give "3 record(s) deleted successfully.".
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    [HttpGet("templates/import")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        var template = await _sender.Send(
            new GetBulkImportTemplateQuery(SettingsImportType.AddOnCodes),
            cancellationToken);
        return File(template.Content, template.ContentType, template.FileName);
    }

    [HttpPost("import")]
    [ProducesResponseType(typeof(BulkImportResult), 200)]
    [ProducesResponseType(400)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<BulkImportResult>> BulkImport(IFormFile file, CancellationToken cancellationToken)
    {
        // A missing or zero-length upload is refused with 400 before any organization lookup.
        if (file == null || file.Length == 0)
            return ControllerResponseHelpers.BadRequestWithDetail("No file or empty file.");

        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (orgId == null)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

        // The buffer is disposed when this action ends, after the awaited Send has finished.
        // Position is reset to 0 because the copy leaves it at the end, where a reader would find
        // no bytes.
        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        ms.Position = 0;
        var command = new BulkImportSettingsCommand(
            SettingsImportType.AddOnCodes,
            orgId.Value,
            ms,
            file.FileName ?? "upload.xlsx");
        var result = await _sender.Send(command, cancellationToken);
        // On failure the errors are joined with "; ", so errors a and b produce a message ending
        // "re-upload: a; b". With an empty error list only "Import failed." is returned.
        if (!result.Success)
        {
            return ControllerResponseHelpers.BadRequestWithDetail(
                result.Errors.Count > 0
                    ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors)
                    : "Import failed.");
        }
        HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} add-on code(s) imported successfully.";
        return Ok(result);
    }
}
