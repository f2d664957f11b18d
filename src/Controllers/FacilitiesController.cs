/*
 * Exposes facility management over HTTP: listing, reading, creating, updating and deleting
 * facilities, bulk deletion, and Excel template download and bulk import. Each action builds a
 * MediatR query or command and dispatches it through the injected sender, then maps the result to
 * an HTTP response. List, create and import work out an organization id through the
 * current-organization provider first; get, update and delete pass only the facility id.
 * Successful writes store a user-facing message in HttpContext.Items under "ApiResponse.Message".
 */
using MeldaLix.Api.Infrastructure;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Settings.Commands.BulkImport;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Application.Facilities.Commands.CreateFacility;
using MeldaLix.Application.Facilities.Commands.DeleteFacility;
using MeldaLix.Application.Facilities.Commands.UpdateFacility;
using MeldaLix.Application.Facilities.Queries.GetFacilities;
using MeldaLix.Application.Facilities.Queries.GetFacilityDetail;
using MeldaLix.Api.Models;
using static MeldaLix.Api.Infrastructure.ControllerResponseHelpers;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Every action requires an authenticated caller because of the class-level Authorize attribute,
/// and all routes sit under api/facilities.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class FacilitiesController : ControllerBase
{
    /// <summary>
    /// MediatR sender that every action uses to reach the application handlers.
    /// </summary>
    private readonly ISender _sender;
    /// <summary>
    /// Supplies the organization id used by the list, create and import actions.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public FacilitiesController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    /// <summary>Get list of facilities with optional server-side pagination, search and filters. Column-specific sorting.</summary>
    [HttpGet]
    [ProducesResponseType(typeof(Application.Common.Models.PaginatedList<FacilityListItemDto>), 200)]
    public async Task<ActionResult<Application.Common.Models.PaginatedList<FacilityListItemDto>>> GetFacilities(
        [FromQuery] Guid? OrganizationId,
        [FromQuery] Guid? entityId,
        [FromQuery] bool? isActive,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? searchFields,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterName,
        [FromQuery] string? filterFacilityType,
        [FromQuery] string? filterAddress,
        [FromQuery] string? filterPosCode,
        [FromQuery] string? filterCreatedBy,
        [FromQuery] DateTime? filterCreatedFrom,
        [FromQuery] DateTime? filterCreatedTo,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // The resolved id replaces the query-string value, and a null result is still passed into
        // the query, unlike in CreateFacility.
        OrganizationId = await this.ResolveOrganizationIdAsync(_currentOrg, OrganizationId, cancellationToken);
        // An omitted page number defaults to 1 and an omitted page size to 10; supplied values are
        // passed on without range checks here.
        var result = await _sender.Send(
            new GetFacilitiesQuery(OrganizationId, entityId, isActive, search, searchField, searchFields, sortBy, sortOrder, filterName, filterFacilityType, filterAddress, filterPosCode, filterCreatedBy, filterCreatedFrom, filterCreatedTo, pageNumber ?? 1, pageSize ?? 10),
            cancellationToken);
        return Ok(result);
    }

    /// <summary>Get a single facility by ID (must belong to current user's org).</summary>
    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(FacilityDetailDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<FacilityDetailDto>> GetFacility(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetFacilityDetailQuery(id), cancellationToken);
        // Success gives 200 with the DTO, NotFound gives 404, and any other status gives a generic
        // 400 that drops the result's error details.
        return result.IsSuccess ? Ok(result.Value) : result.Status == Ardalis.Result.ResultStatus.NotFound ? NotFoundWithDetail("Facility not found.") : BadRequestWithDetail("Invalid request.");
    }

    /// <summary>Create a facility for the current user's organization.</summary>
    [HttpPost]
    [ProducesResponseType(typeof(Guid), 201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<Guid>> CreateFacility([FromBody] CreateFacilityRequest request, CancellationToken cancellationToken)
    {
        Guid? orgId = await this.ResolveOrganizationIdAsync(_currentOrg, request.OrganizationId, cancellationToken);
        // Creation cannot go ahead without an organization, so a null id is rejected with 400
        // before any command is sent.
        if (!orgId.HasValue)
            return BadRequest("Organization is required for creating a facility.");
        var command = new CreateFacilityCommand(orgId.Value, request.Name, request.FacilityType, request.AddressLine1, request.AddressLine2, request.ZipCode, request.EntityId, request.PosCode, request.IsActive);
        var result = await _sender.Send(command, cancellationToken);
        if (result.IsSuccess)
        {
            // Nothing in this controller reads this entry; it is set only on success, for other
            // code in the request pipeline that looks up this key.
            HttpContext.Items["ApiResponse.Message"] = $"Facility '{request.Name}' created successfully.";
            // Returns 201 with a Location header built from the GetFacility route and the new id,
            // and the id itself as the body.
            return CreatedAtAction(nameof(GetFacility), new { id = result.Value }, result.Value);
        }
        // Any status other than NotFound returns 400 with the result's validation errors, which
        // may be an empty list.
        return result.Status == Ardalis.Result.ResultStatus.NotFound ? NotFoundWithDetail("Facility not found.") : BadRequest(result.ValidationErrors);
    }

    /// <summary>Update an existing facility (must belong to current user's org).</summary>
    [HttpPut("{id:guid}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> UpdateFacility(Guid id, [FromBody] UpdateFacilityRequest request, CancellationToken cancellationToken)
    {
        // No organization is resolved here; the command carries only the route id and the request
        // fields.
        var command = new UpdateFacilityCommand(id, request.Name, request.FacilityType, request.AddressLine1, request.AddressLine2, request.ZipCode, request.EntityId, request.PosCode, request.IsActive);
        var result = await _sender.Send(command, cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = $"Facility '{request.Name}' updated successfully.";
            return Ok();
        }
        return result.Status == Ardalis.Result.ResultStatus.NotFound ? NotFoundWithDetail("Facility not found.") : BadRequest(result.ValidationErrors);
    }

    /// <summary>Delete a facility (must belong to current user's org).</summary>
    [HttpDelete("{id:guid}")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> DeleteFacility(Guid id, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new DeleteFacilityCommand(id), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Facility deleted successfully.";
            return Ok();
        }
        // Any non-success status other than NotFound collapses to a generic 400.
        return result.Status == Ardalis.Result.ResultStatus.NotFound ? NotFoundWithDetail("Facility not found.") : BadRequestWithDetail("Invalid request.");
    }

    /// <summary>Bulk delete multiple facilities by their IDs.</summary>
    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        var errors = new List<string>();
        // Deletes run one at a time as separate commands, and a failure does not stop the loop or
        // undo earlier deletes. For example, with ids [a, b, c] where only b fails, a and c stay
        // deleted and the response is 400 "Failed to delete b.".
        foreach (var id in request.Ids)
        {
            var result = await _sender.Send(new DeleteFacilityCommand(id), cancellationToken);
            if (!result.IsSuccess)
                errors.Add($"Failed to delete {id}.");
        }
        if (errors.Count > 0)
            return BadRequestWithDetail(string.Join(" ", errors));
        // Reached only when every delete succeeded. An empty id list skips the loop and reports "0
        // record(s) deleted successfully.".
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    /// <summary>Download Excel template for bulk import (Facilities).</summary>
    [HttpGet("templates/import")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        var response = await _sender.Send(new GetBulkImportTemplateQuery(SettingsImportType.Facilities), cancellationToken);
        // Streams the generated template back using the content, content type and file name that
        // the query returns.
        return File(response.Content, response.ContentType, response.FileName);
    }

    /// <summary>Bulk import from Excel for the current organization.</summary>
    [HttpPost("import")]
    [ProducesResponseType(typeof(BulkImportResult), 200)]
    [ProducesResponseType(400)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<BulkImportResult>> BulkImport(IFormFile file, CancellationToken cancellationToken)
    {
        // Null or zero-length uploads are rejected before any organization lookup or copying.
        if (file == null || file.Length == 0) return BadRequest("No file or empty file.");
        // The organization comes only from the provider; this endpoint takes no organization id
        // from the request.
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (!orgId.HasValue) return ForbidWithDetail("Organization context required.");
        // The stream is disposed when the action returns, after the awaited Send, so the handler
        // must finish reading it before then.
        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        // Rewinds after the copy; otherwise the handler would start reading at the end and see no
        // data.
        ms.Position = 0;
        var result = await _sender.Send(
            new BulkImportSettingsCommand(SettingsImportType.Facilities, orgId.Value, ms, file.FileName ?? "upload.xlsx"),
            cancellationToken);
        if (!result.Success)
            return BadRequestWithDetail(result.Errors.Count > 0 ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors) : "Import failed.");
        // The success message uses the handler's RowsImported count, not the number of rows in the
        // file.
        HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} facilities imported successfully.";
        return Ok(result);
    }
}
