/*
 * Exposes modifier records over HTTP by turning each request into a MediatR query or command and
 * returning its result with the matching status code. Listing, lookup, create, update, delete and
 * bulk delete pass straight through to their handlers. The import template and the bulk import
 * share the settings import pipeline, keyed by the Modifiers import type. Only bulk import needs
 * the current organization, so that provider is used by that action alone.
 */
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Modifiers.Commands.CreateModifier;
using MeldaLix.Application.Modifiers.Commands.DeleteModifier;
using MeldaLix.Application.Modifiers.Commands.UpdateModifier;
using MeldaLix.Application.Modifiers.Queries.GetModifierById;
using MeldaLix.Application.Modifiers.Queries.GetModifiers;
using MeldaLix.Application.Settings.Commands.BulkImport;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class ModifiersController : ControllerBase
{
    /// <summary>
    /// Dispatches every query and command; this controller holds no other state.
    /// </summary>
    private readonly ISender _sender;
    /// <summary>
    /// Read only by BulkImport, which refuses the upload when no organization resolves.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public ModifiersController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<ModifierDto>), 200)]
    public async Task<ActionResult<PaginatedList<ModifierDto>>> GetModifiers(
        [FromQuery] string? modifierCode,
        [FromQuery] ModifierType? modifierType,
        [FromQuery] bool? isActive,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? searchFields,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterModifierCode,
        [FromQuery] string? filterDescription,
        [FromQuery] ModifierType? filterModifierType,
        [FromQuery] string? filterCreatedBy,
        [FromQuery] DateTime? filterCreatedFrom,
        [FromQuery] DateTime? filterCreatedTo,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // Arguments are positional, so their order must match the query's constructor. Missing
        // paging falls back to page 1 with 10 rows, so a bare GET returns the first ten matches.
        var query = new GetModifiersQuery(
            modifierCode, modifierType, isActive, search, searchField, searchFields, sortBy, sortOrder,
            filterModifierCode, filterDescription, filterModifierType, filterCreatedBy, filterCreatedFrom, filterCreatedTo,
            pageNumber ?? 1, pageSize ?? 10);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(ModifierDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ModifierDto>> GetModifierById(Guid id, CancellationToken cancellationToken)
    {
        // The result is wrapped in 200 as returned; this action does not check for a missing
        // record itself.
        var dto = await _sender.Send(new GetModifierByIdQuery(id), cancellationToken);
        return Ok(dto);
    }

    [HttpPost]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<Guid>> CreateModifier(
        [FromBody] CreateModifierCommand command,
        CancellationToken cancellationToken)
    {
        var id = await _sender.Send(command, cancellationToken);
        // Answers 201 with a Location header built from GetModifierById and the new id, and the id
        // also forms the body.
        return CreatedAtAction(nameof(GetModifierById), new { id }, id);
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> UpdateModifier(
        Guid id,
        [FromBody] UpdateModifierCommand command,
        CancellationToken cancellationToken)
    {
        // The with-expression copies the command with the route id, so the URL decides which
        // modifier changes even if the body carries a different Id.
        await _sender.Send(command with { Id = id }, cancellationToken);
        return NoContent();
    }

    [HttpDelete("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> DeleteModifier(Guid id, CancellationToken cancellationToken)
    {
        await _sender.Send(new DeleteModifierCommand(id), cancellationToken);
        return NoContent();
    }

    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] Models.BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        // Deletes run one at a time, each awaited before the next. If one throws, the ones before
        // it have already been sent and the rest are skipped.
        foreach (var id in request.Ids)
            await _sender.Send(new DeleteModifierCommand(id), cancellationToken);
        // The count comes from the submitted id list, not from a tally of deletions.
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    [HttpGet("templates/import")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        var template = await _sender.Send(new GetBulkImportTemplateQuery(SettingsImportType.Modifiers), cancellationToken);
        return File(template.Content, template.ContentType, template.FileName);
    }

    [HttpPost("import")]
    [Consumes("multipart/form-data")]
    [ProducesResponseType(typeof(BulkImportResult), 200)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<BulkImportResult>> BulkImport(IFormFile? file, CancellationToken cancellationToken)
    {
        // A missing or zero-length upload is rejected before the organization is looked up.
        if (file is null || file.Length == 0)
            return ControllerResponseHelpers.BadRequestWithDetail("No file or empty file.");
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (!orgId.HasValue)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");
        // The upload is buffered in memory and the stream is disposed when the action ends, after
        // the handler has finished with it.
        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        // Rewinds to the start after the copy, which leaves the position at the end; otherwise the
        // handler would read nothing.
        ms.Position = 0;
        var result = await _sender.Send(new BulkImportSettingsCommand(SettingsImportType.Modifiers, orgId.Value, ms, file.FileName ?? "upload.xlsx"), cancellationToken);
        if (!result.Success)
            return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.Count > 0 ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors) : "Import failed.");
        HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} modifiers imported successfully.";
        return Ok(result);
    }
}
