/*
 * Exposes authorized HTTP endpoints under api/ZipGeoMappings for listing, reading, creating,
 * updating, deleting, bulk-deleting, template download and file import of zip-geo mappings. Each
 * action only turns route, query, body or uploaded-file input into a MediatR request and sends it
 * through the injected ISender, so validation and persistence happen in the handlers. Create,
 * update, delete, bulk-delete and a successful import store a success message in HttpContext.Items
 * under "ApiResponse.Message" only after the handler returns, so a thrown exception leaves it
 * unset. The controller keeps no state besides the sender.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using MeldaLix.Api.Infrastructure;
using MeldaLix.Api.Models;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.GeographyResolution.Commands.CreateZipGeoMapping;
using MeldaLix.Application.GeographyResolution.Commands.DeleteZipGeoMapping;
using MeldaLix.Application.GeographyResolution.Commands.ImportZipGeoMappings;
using MeldaLix.Application.GeographyResolution.Commands.UpdateZipGeoMapping;
using MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingById;
using MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingLookups;
using MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappings;
using MeldaLix.Application.GeographyResolution.Queries.GetZipGeoMappingTemplate;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// [ApiController] makes binding failures on body and query input return 400 automatically, and
/// [Authorize] applies to every action in the class.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class ZipGeoMappingsController : ControllerBase
{
    private readonly ISender _sender;

    public ZipGeoMappingsController(ISender sender) => _sender = sender;

    [HttpGet("lookups")]
    [ProducesResponseType(typeof(ZipGeoMappingLookupsDto), 200)]
    public async Task<ActionResult<ZipGeoMappingLookupsDto>> GetLookups(CancellationToken cancellationToken)
    {
        // The query takes no parameters, and its lists are returned unchanged as a 200.
        var result = await _sender.Send(new GetZipGeoMappingLookupsQuery(), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Get paginated Zip Geo Mappings with filters.
    /// </summary>
    /// <param name="fsCategory">Filter by zip-geo mapping category.</param>
    /// <param name="state">Filter by state.</param>
    /// <param name="zip">Filter by ZIP code.</param>
    /// <param name="year">Filter by effective year.</param>
    /// <param name="active">Filter by active status.</param>
    /// <param name="search">General search.</param>
    /// <param name="searchField">Field to apply 'Search' to.</param>
    /// <param name="searchFields">Comma-separated fields for general search.</param>
    /// <param name="sortBy">Sorting field.</param>
    /// <param name="sortOrder">Sorting direction (asc, desc).</param>
    /// <param name="filterMappingName">Filter by mapping name.</param>
    /// <param name="filterStateZip">Filter by state or ZIP.</param>
    /// <param name="filterGeo">Filter by geo.</param>
    /// <param name="pageNumber">Page number (defaults to 1).</param>
    /// <param name="pageSize">Records per page (defaults to 10).</param>
    /// <returns>Paginated zip-geo mapping list.</returns>
    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<ZipGeoMappingDto>), 200)]
    public async Task<ActionResult<PaginatedList<ZipGeoMappingDto>>> GetZipGeoMappings(
        [FromQuery] ZipGeoFsCategory? fsCategory,
        [FromQuery] string? state,
        [FromQuery] string? zip,
        [FromQuery] int? year,
        [FromQuery] bool? active,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? searchFields,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterMappingName,
        [FromQuery] string? filterStateZip,
        [FromQuery] string? filterGeo,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // Missing paging values fall back to page 1 with 10 rows. Supplied values, including zero
        // or negatives, are passed on unchecked here; for example, ?pageSize=25 gives page 1 with
        // 25 rows.
        var requestPageNumber = pageNumber ?? 1;
        var requestPageSize = pageSize ?? 10;

        // The arguments are positional and must keep the record's parameter order. Several are
        // strings, so a swapped pair would still compile.
        var query = new GetZipGeoMappingsQuery(
            fsCategory,
            state,
            zip,
            year,
            active,
            search,
            searchField,
            searchFields,
            sortBy,
            sortOrder,
            filterMappingName,
            filterStateZip,
            filterGeo,
            requestPageNumber,
            requestPageSize);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Get Zip Geo Mapping by Id.
    /// </summary>
    /// <param name="id">Zip-Geo Mapping Id.</param>
    /// <returns>Zip-Geo Mapping by Id.</returns>
    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(ZipGeoMappingDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<ZipGeoMappingDto>> GetZipGeoMappingById(Guid id, CancellationToken cancellationToken)
    {
        // Returns 200 with whatever the handler yields, because this action has no not-found
        // branch of its own.
        var result = await _sender.Send(new GetZipGeoMappingByIdQuery(id), cancellationToken);
        return Ok(result);
    }

    [HttpPost]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<Guid>> CreateZipGeoMapping(
        [FromBody] CreateZipGeoMappingCommand command,
        CancellationToken cancellationToken)
    {
        // The handler's result is used as the new mapping's id.
        var result = await _sender.Send(command, cancellationToken);
        HttpContext.Items["ApiResponse.Message"] = "Zip-geo mapping created successfully.";
        // Answers 201 with a Location header built from the GetZipGeoMappingById route and the new
        // id, and the id itself as the body.
        return CreatedAtAction(nameof(GetZipGeoMappingById), new { id = result }, result);
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> UpdateZipGeoMapping(
        Guid id,
        [FromBody] UpdateZipGeoMappingCommand command,
        CancellationToken cancellationToken)
    {
        // A record copy sets the route id over any Id in the body, so the URL decides which
        // mapping is updated.
        var commandWithId = command with { Id = id };
        await _sender.Send(commandWithId, cancellationToken);
        HttpContext.Items["ApiResponse.Message"] = "Zip-geo mapping updated successfully.";
        return NoContent();
    }

    [HttpDelete("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> DeleteZipGeoMapping(Guid id, CancellationToken cancellationToken)
    {
        await _sender.Send(new DeleteZipGeoMappingCommand(id), cancellationToken);
        HttpContext.Items["ApiResponse.Message"] = "Zip-geo mapping deleted successfully.";
        return NoContent();
    }

    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete(
        [FromBody] BulkDeleteRequest request,
        CancellationToken cancellationToken)
    {
        // Deletes are sent one at a time in list order. If one throws, later ids are not
        // attempted, while earlier ones have already been sent.
        foreach (var id in request.Ids)
        {
            await _sender.Send(new DeleteZipGeoMappingCommand(id), cancellationToken);
        }
        
        // The count is of requested ids, so [a, a, b] reports 3 record(s). This action returns 200
        // with no body, unlike the single delete's 204.
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    [HttpGet("templates")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> DownloadTemplate(
        [FromQuery] ZipGeoFsCategory fsCategory,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetZipGeoMappingTemplateQuery(fsCategory), cancellationToken);
        // Sends the handler's byte array as a download with its content type and file name.
        return File(result.Content, result.ContentType, result.FileName);
    }

    /// <summary>
    /// Upload and import zip-geo mappings from Excel.
    /// </summary>
    [HttpPost("import")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<ZipGeoMappingImportResult>> Import(
        [FromQuery] ZipGeoFsCategory fsCategory,
        IFormFile file,
        CancellationToken cancellationToken)
    {
        // A missing or zero-byte upload is rejected before any copying or handler call.
        if (file == null || file.Length == 0)
        {
            return BadRequest("No file or empty file.");
        }
        // Buffers the whole upload in memory. Because of await using, the stream is disposed only
        // when the action returns, after the handler has finished with it.
        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        // Rewinds to the start, because the copy leaves the position at the end and a reader would
        // otherwise see no data.
        ms.Position = 0;

        // A null client file name falls back to upload.xlsx.
        var command = new ImportZipGeoMappingsCommand(fsCategory, ms, file.FileName ?? "upload.xlsx");
        var result = await _sender.Send(command, cancellationToken);
        if (!result.Success)
        {
            // Errors are joined with "; ", so ["A", "B"] becomes "A; B". A null or empty list
            // gives the generic message, because null?.Count > 0 is false.
            var message = result.Errors?.Count > 0
                ? string.Join("; ", result.Errors)
                : "Zip-geo mappings import failed.";
            return ControllerResponseHelpers.BadRequestWithDetail(message);
        }

        HttpContext.Items["ApiResponse.Message"] = "Zip-geo mappings imported successfully.";
        return Ok(result);
    }
}
