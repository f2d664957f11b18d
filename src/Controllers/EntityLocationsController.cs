/*
 * Exposes HTTP endpoints for locations: paged listing, detail, create, update, single and bulk
 * delete, linking and unlinking locations with an entity, downloading an import template and Excel
 * bulk import. Each action builds a MediatR query or command from route, query-string and body
 * values, sends it through ISender, and turns the returned status into an HTTP response through
 * the shared helpers such as NotFoundWithDetail and ConflictWithDetail. Most successful writes
 * also store a user-facing message in HttpContext.Items under "ApiResponse.Message", where code
 * outside the controller can read it.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.EntityLocations.Commands.CreateEntityLocation;
using MeldaLix.Application.EntityLocations.Commands.DeleteEntityLocation;
using MeldaLix.Application.EntityLocations.Commands.LinkEntityLocations;
using MeldaLix.Application.EntityLocations.Commands.UpdateEntityLocation;
using MeldaLix.Application.EntityLocations.Commands.UnlinkEntityLocation;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Enums;
using Microsoft.AspNetCore.Authorization;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using static MeldaLix.Api.Infrastructure.ControllerResponseHelpers;
using ApplicationGetEntityLocationDetail = MeldaLix.Application.EntityLocations.Queries.GetEntityLocationDetail;
using ApplicationGetEntityLocations = MeldaLix.Application.EntityLocations.Queries.GetEntityLocations;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Authorize applies to every action, so all endpoints require an authenticated caller; the base
/// route resolves to api/EntityLocations, while the link and unlink actions use routes starting
/// with "/" that replace this prefix.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class EntityLocationsController : ControllerBase
{
    private readonly ISender _sender;
    /// <summary>
    /// Read only by BulkImport, which needs the caller's organization id for the import command.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public EntityLocationsController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    /// <summary>
    /// Gets locations with optional filter by entity. Free sorting; optional filters by location name, type, physical address. Default page size 10.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<ApplicationGetEntityLocations.EntityLocationListItemDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<PaginatedList<ApplicationGetEntityLocations.EntityLocationListItemDto>>> GetEntityLocations(
        [FromQuery] Guid? entityId,
        [FromQuery] Guid? notLinkedToEntityId,
        [FromQuery] bool? isActive,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? searchFields,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterLocationName,
        [FromQuery] LocationType? filterLocationType,
        [FromQuery] string? filterPosCode,
        [FromQuery] string? filterPhysicalAddress,
        [FromQuery] string? filterCreatedBy,
        [FromQuery] DateTime? filterCreatedFrom,
        [FromQuery] DateTime? filterCreatedTo,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // Filters pass through unchanged as null when absent, so the handler decides how search,
        // searchField and searchFields combine; only paging gets defaults here, so a request with
        // just pageSize=25 asks for page 1 with 25 rows, and a bare request asks for page 1 with
        // 10.
        var query = new ApplicationGetEntityLocations.GetEntityLocationsQuery(
            entityId,
            notLinkedToEntityId,
            isActive,
            search,
            searchField,
            searchFields,
            sortBy,
            sortOrder,
            filterLocationName,
            filterLocationType,
            filterPosCode,
            filterPhysicalAddress,
            filterCreatedBy,
            filterCreatedFrom,
            filterCreatedTo,
            pageNumber ?? 1,
            pageSize ?? 10);
        // The list result is returned as-is with 200, with no failure branch.
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Gets a single location by Id.
    /// </summary>
    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(ApplicationGetEntityLocationDetail.EntityLocationDetailDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ApplicationGetEntityLocationDetail.EntityLocationDetailDto>> GetEntityLocation(Guid id, CancellationToken cancellationToken)
    {
        var query = new ApplicationGetEntityLocationDetail.GetEntityLocationDetailQuery(id);
        var result = await _sender.Send(query, cancellationToken);
        // NotFound maps to 404, and any other failure status falls through to a generic 400.
        if (result.IsSuccess)
            return Ok(result.Value);
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? NotFoundWithDetail("Location not found.")
            : BadRequestWithDetail("Invalid request.");
    }

    /// <summary>
    /// Creates a new location and links it to one or more entities.
    /// </summary>
    [HttpPost]
    [ProducesResponseType(typeof(Guid), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<Guid>> CreateEntityLocation([FromBody] CreateEntityLocationRequest request, CancellationToken cancellationToken)
    {
        var command = new CreateEntityLocationCommand(
            request.EntityIds,
            request.LocationName,
            request.LocationType,
            request.PosCode,
            request.PhysicalAddress,
            request.IsActive);
        var result = await _sender.Send(command, cancellationToken);
        if (result.IsSuccess)
        {
            // The message echoes the name sent in the request rather than any value read back
            // after saving.
            HttpContext.Items["ApiResponse.Message"] = $"Location with name '{request.LocationName}' created successfully.";
            // CreatedAtAction answers 201 with a Location header built from the GetEntityLocation
            // route and the new id, and sends that Guid as the body.
            return CreatedAtAction(nameof(GetEntityLocation), new { id = result.Value }, result.Value);
        }

        // Failures other than NotFound return 400 whose body is the result's ValidationErrors
        // list, so the caller sees field-level errors rather than a single detail string.
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? NotFoundWithDetail("Entity or location not found.")
            : BadRequest(result.ValidationErrors);
    }

    /// <summary>
    /// Updates an existing location and its entity links.
    /// </summary>
    [HttpPut("{id:guid}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateEntityLocation(Guid id, [FromBody] UpdateEntityLocationRequest request, CancellationToken cancellationToken)
    {
        // The location id comes from the route; the body supplies only the new values and entity
        // links.
        var command = new UpdateEntityLocationCommand(
            id,
            request.EntityIds,
            request.LocationName,
            request.LocationType,
            request.PosCode,
            request.PhysicalAddress,
            request.IsActive);
        var result = await _sender.Send(command, cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = $"Location with name '{request.LocationName}' updated successfully.";
            return Ok();
        }

        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? NotFoundWithDetail("Entity or location not found.")
            : BadRequest(result.ValidationErrors);
    }

    /// <summary>
    /// Deletes a location.
    /// </summary>
    [HttpDelete("{id:guid}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<IActionResult> DeleteEntityLocation(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new DeleteEntityLocationCommand(id), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Location deleted successfully.";
            return Ok();
        }

        // Delete distinguishes three failures: missing location (404), a conflict reported by the
        // handler (409), and anything else (400).
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return NotFoundWithDetail("Location not found.");
        // The handler's first error message is preferred as the 409 detail; the fixed text is used
        // only when the handler supplied none.
        if (result.Status == Ardalis.Result.ResultStatus.Conflict)
            return ConflictWithDetail(result.Errors.FirstOrDefault() ?? "Location cannot be deleted because it is in use.");
        return BadRequestWithDetail("Invalid request.");
    }

    /// <summary>
    /// Bulk delete locations.
    /// </summary>
    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] Models.BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        // Ids are deleted one at a time, each with its own command, so earlier deletions stay in
        // place when a later one fails. For ids A, B and C where only B fails, A and C are removed
        // and the response is 400 with "Failed to delete B."; the handler's reason for the failure
        // is not passed on.
        var errors = new List<string>();
        foreach (var id in request.Ids)
        {
            var result = await _sender.Send(new DeleteEntityLocationCommand(id), cancellationToken);
            if (!result.IsSuccess)
                errors.Add($"Failed to delete {id}.");
        }
        // Any single failure turns the whole response into 400, even though the other deletions
        // went through.
        if (errors.Count > 0)
            return BadRequestWithDetail(string.Join(" ", errors));
        // The count is the number of ids requested, which equals the number deleted only because
        // this line is reached when none failed; an empty list reports "0 record(s) deleted
        // successfully."
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    /// <summary>
    /// Links locations to an entity and returns the number of links made.
    /// </summary>
    [HttpPost("/api/Entities/{entityId:guid}/locations/link")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> LinkLocations(Guid entityId, [FromBody] LinkEntityLocationsRequest request, CancellationToken cancellationToken)
    {
        // The handler receives both the entity id and the location ids; the value it returns is
        // the count of links made, used in the message and as the response body.
        var command = new LinkEntityLocationsCommand(entityId, request.EntityLocationIds);
        var result = await _sender.Send(command, cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = $"{result.Value} location(s) linked successfully.";
            return Ok(result.Value);
        }

        // As in create and update, non-NotFound failures return the validation error list as a 400
        // body.
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? NotFoundWithDetail("Entity or location not found.")
            : BadRequest(result.ValidationErrors);
    }

    /// <summary>
    /// Unlinks a location from an entity. Returns 409 if the location cannot be unlinked.
    /// </summary>
    [HttpDelete("/api/Entities/{entityId:guid}/locations/{locationId:guid}/link")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    public async Task<IActionResult> UnlinkLocation(Guid entityId, Guid locationId, CancellationToken cancellationToken)
    {
        // Both ids come from the route, so no request body is read.
        var result = await _sender.Send(new UnlinkEntityLocationCommand(entityId, locationId), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Location unlinked successfully.";
            return Ok();
        }

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return NotFoundWithDetail("Location link not found.");
        // A conflict detail comes from the handler's first error when present, otherwise the fixed
        // fallback text.
        if (result.Status == Ardalis.Result.ResultStatus.Conflict)
        {
            var detail = result.Errors.FirstOrDefault() ?? "Location cannot be unlinked.";
            return ConflictWithDetail(detail);
        }

        return BadRequestWithDetail("Invalid request.");
    }

    /// <summary>
    /// Downloads the Excel template for bulk import of locations.
    /// </summary>
    [HttpGet("templates/import")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        // The same settings query serves other import kinds; LocationImport selects the location
        // template, and the file content, MIME type and download name all come from the query
        // result.
        var result = await _sender.Send(new Application.Settings.Queries.GetBulkImportTemplate.GetBulkImportTemplateQuery(SettingsImportType.LocationImport), cancellationToken);
        return File(result.Content, result.ContentType, result.FileName);
    }

    /// <summary>
    /// Bulk imports locations from Excel.
    /// </summary>
    [HttpPost("import")]
    [ProducesResponseType(typeof(BulkImportResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<BulkImportResult>> BulkImport(IFormFile file, CancellationToken cancellationToken)
    {
        // A missing or zero-byte upload is rejected before the organization lookup or any command
        // is sent.
        if (file == null || file.Length == 0)
            return BadRequest("No file or empty file.");

        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // Without an organization context the import cannot be scoped, so the request is refused
        // with 403 rather than 400.
        if (orgId == null) return ForbidWithDetail("Organization context required.");

        // The upload is buffered fully in memory so the command receives a stream it can read from
        // the start and seek in.
        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        // CopyToAsync leaves the position at the end of the stream; resetting it to 0 lets the
        // importer read from the first byte instead of seeing an empty stream.
        ms.Position = 0;
        // When the client sends no file name, "upload.xlsx" is passed instead.
        var result = await _sender.Send(new Application.Settings.Commands.BulkImport.BulkImportSettingsCommand(
            SettingsImportType.LocationImport,
            orgId.Value,
            ms,
            file.FileName ?? "upload.xlsx"), cancellationToken);
        // Errors reported by the import are joined with "; " into one 400 detail; with no errors
        // listed, only "Import failed." is returned.
        if (!result.Success)
            return BadRequestWithDetail(result.Errors.Count > 0
                ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors)
                : "Import failed.");
        // The success message uses RowsImported from the command result, and the full result
        // object is returned as the 200 body.
        HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} locations imported successfully.";
        return Ok(result);
    }
}
