/*
 * Exposes HTTP endpoints for fee schedules and their lines, turning route, query-string, body and
 * file-upload input into MediatR queries and commands that are dispatched through ISender. Most
 * actions build one request, await _sender.Send, and map the outcome to Ok, Created, NoContent or
 * an error response built by ControllerResponseHelpers. On success many actions store a message in
 * HttpContext.Items under "ApiResponse.Message", so that later parts of the request pipeline can
 * read it. Uploads are copied into a MemoryStream before dispatch, and the fee schedule bulk
 * import also needs the caller's organization id.
 */
using MeldaLix.Api.Infrastructure;
using MeldaLix.Api.Models;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.FeeSchedules.Commands.CreateFeeSchedule;
using MeldaLix.Application.FeeSchedules.Commands.CreateFeeScheduleLine;
using MeldaLix.Application.FeeSchedules.Commands.DeleteFeeSchedule;
using MeldaLix.Application.FeeSchedules.Commands.DeleteFeeScheduleLine;
using MeldaLix.Application.FeeSchedules.Commands.ImportFeeScheduleLines;
using MeldaLix.Application.FeeSchedules.Commands.UpdateFeeSchedule;
using MeldaLix.Application.FeeSchedules.Commands.UpdateFeeScheduleLine;
using MeldaLix.Application.FeeSchedules.Queries.GetCptFee;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleById;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleCategoryCounts;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLines;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLinesTemplate;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLookups;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleSelection;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeSchedules;
using MeldaLix.Application.Settings.Commands.BulkImport;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public partial class FeeSchedulesController : ControllerBase
{
    /// <summary>
    /// Every action sends its query or command through this sender; the controller holds no data
    /// access of its own.
    /// </summary>
    private readonly ISender _sender;
    /// <summary>
    /// Only BulkImport uses this provider, to get the organization id that goes into the import
    /// command.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public FeeSchedulesController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    [HttpGet("lookups")]
    [ProducesResponseType(typeof(FeeScheduleLookupsDto), 200)]
    public async Task<ActionResult<FeeScheduleLookupsDto>> GetLookups(CancellationToken cancellationToken)
    {
        // The lookups query takes no parameters, and its result is returned unchanged.
        var query = new GetFeeScheduleLookupsQuery();
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    /// <summary>Returns counts of fee schedules grouped by category.</summary>
    [HttpGet("counts-by-category")]
    [ProducesResponseType(typeof(FeeScheduleCategoryCountsDto), 200)]
    public async Task<ActionResult<FeeScheduleCategoryCountsDto>> GetCategoryCounts(CancellationToken cancellationToken)
    {
        var query = new GetFeeScheduleCategoryCountsQuery();
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    /// <summary>Returns list of fee schedules. Optional category and state. Pagination via pageNumber and pageSize.</summary>
    [HttpGet]
    [ProducesResponseType(typeof(MeldaLix.Application.Common.Models.PaginatedList<FeeScheduleDto>), 200)]
    public async Task<ActionResult<MeldaLix.Application.Common.Models.PaginatedList<FeeScheduleDto>>> GetFeeSchedules(
        [FromQuery] FeeScheduleCategory? category,
        [FromQuery] string? state,
        [FromQuery] string? status,
        [FromQuery] int? year,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? searchFields,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterScheduleCode,
        [FromQuery] string? filterAdoptFeeScheduleId,
        [FromQuery] string? filterState,
        [FromQuery] FeeScheduleGeoType? filterGeoType,
        [FromQuery] string? filterGeoCode,
        [FromQuery] string? filterGeoName,
        [FromQuery] BillingType? filterBillingType,
        [FromQuery] int? filterEffectiveYear,
        [FromQuery] string? filterCreatedBy,
        [FromQuery] DateTime? filterCreatedFrom,
        [FromQuery] DateTime? filterCreatedTo,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // The status text is converted by ParseStatus before it goes into the query, and an
        // omitted pageNumber or pageSize becomes 1 or 10. No range check is done here, so 0 or
        // negative page values reach the handler as sent.
        var query = new GetFeeSchedulesQuery(
            category,
            state,
            ParseStatus(status),
            year,
            search,
            searchField,
            searchFields,
            sortBy,
            sortOrder,
            filterScheduleCode,
            filterAdoptFeeScheduleId,
            filterState,
            filterGeoType,
            filterGeoCode,
            filterGeoName,
            filterBillingType,
            filterEffectiveYear,
            filterCreatedBy,
            filterCreatedFrom,
            filterCreatedTo,
            pageNumber ?? 1,
            pageSize ?? 10);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Tries three readings in a fixed order: boolean text first ("true" gives Active, "false"
    /// gives Inactive), then a defined integer value of the enum, then an enum name matched without
    /// regard to case, so "ACTIVE" and "active" give the same result.
    /// </summary>
    private static FeeScheduleStatus? ParseStatus(string? status)
    {
        // Null, empty or whitespace-only status returns null before Trim is called, so Trim never
        // runs on null.
        if (string.IsNullOrWhiteSpace(status)) return null;
        var trimmed = status.Trim();
        // Handle boolean strings (true/false)
        if (bool.TryParse(trimmed, out var boolResult))
            return boolResult ? FeeScheduleStatus.Active : FeeScheduleStatus.Inactive;
        // Handle integer enum values
        if (int.TryParse(trimmed, out var intResult) && Enum.IsDefined(typeof(FeeScheduleStatus), intResult))
            return (FeeScheduleStatus)intResult;
        // Handle enum string names
        if (Enum.TryParse<FeeScheduleStatus>(trimmed, ignoreCase: true, out var enumResult))
            return enumResult;
        // Text that none of the three parses accept also yields null, so the caller gets no error
        // for an unrecognised status.
        return null;
    }

    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(FeeScheduleDetailDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<FeeScheduleDetailDto>> GetFeeScheduleById(Guid id, CancellationToken cancellationToken)
    {
        // The result is wrapped in Ok without a null check, so this method itself never returns
        // the declared 404.
        var query = new GetFeeScheduleByIdQuery(id);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    [HttpPost]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    public async Task<ActionResult<Guid>> CreateFeeSchedule([FromBody] CreateFeeScheduleCommand command, CancellationToken cancellationToken)
    {
        // The command is sent as bound from the body, and the returned Guid is the new schedule's
        // id.
        var id = await _sender.Send(command, cancellationToken);
        HttpContext.Items["ApiResponse.Message"] = $"Fee schedule with code '{command.ScheduleCode}' created successfully.";
        // CreatedAtAction sends 201 with a Location header built from the GetFeeScheduleById route
        // and the new id, and it also puts the id in the response body.
        return CreatedAtAction(nameof(GetFeeScheduleById), new { id }, id);
    }

    [HttpPut("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> UpdateFeeSchedule(Guid id, [FromBody] UpdateFeeScheduleRequest request, CancellationToken cancellationToken)
    {
        // The id comes from the route, not the body, and each field of the request is copied into
        // the command one by one.
        var command = new UpdateFeeScheduleCommand(
            id,
            request.ScheduleCode,
            request.Category,
            request.State,
            request.GeoType,
            request.GeoCode,
            request.GeoName,
            request.BillingType,
            request.Years,
            request.Quarters,
            request.CalculationModel,
            request.AdoptFeeScheduleId,
            request.MultiplierPct,
            request.FallbackCategory,
            request.Status,
            request.Source,
            request.Notes);
        // Any value returned by Send is not inspected, so this action returns 204 whenever Send
        // completes without throwing.
        await _sender.Send(command, cancellationToken);
        HttpContext.Items["ApiResponse.Message"] = $"Fee schedule with code '{request.ScheduleCode}' updated successfully.";
        return NoContent();
    }

    /// <summary>
    /// Deletes multiple fee schedules.
    /// </summary>
    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        // Each id is deleted with its own command, one at a time. A failure does not stop the
        // loop, and deletions that already succeeded are not reversed. Example: for ids A, B and C
        // where only B fails, A and C stay deleted and the response is 400 with "Failed to delete
        // B.".
        var errors = new List<string>();
        foreach (var id in request.Ids)
            if (!(await _sender.Send(new DeleteFeeScheduleCommand(id), cancellationToken)).IsSuccess)
                errors.Add($"Failed to delete {id}.");
        if (errors.Count > 0)
            return ControllerResponseHelpers.BadRequestWithDetail(string.Join(" ", errors));

        // The count is request.Ids.Count, not a count of successful deletes. With an empty list
        // the loop does nothing and the response is 200 with "0 record(s) deleted successfully.".
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    /// <summary>
    /// Deletes a fee schedule.
    /// </summary>
    [HttpDelete("{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> DeleteFeeSchedule(Guid id, CancellationToken cancellationToken)
    {
        // The Ardalis Result status picks the response: success gives 204, NotFound gives 404 with
        // a fixed text, Conflict gives 409 with the first error or a default, and any other status
        // gives 400.
        var result = await _sender.Send(new DeleteFeeScheduleCommand(id), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Fee schedule deleted successfully.";
            return NoContent();
        }

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Fee schedule not found.");
        if (result.Status == Ardalis.Result.ResultStatus.Conflict)
            return ControllerResponseHelpers.ConflictWithDetail(result.Errors.FirstOrDefault() ?? "Fee schedule cannot be deleted because it is in use.");
        return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.FirstOrDefault() ?? "Invalid request.");
    }

    [HttpGet("{feeScheduleId:guid}/lines")]
    [ProducesResponseType(typeof(MeldaLix.Application.Common.Models.PaginatedList<FeeScheduleLineDto>), 200)]
    public async Task<ActionResult<MeldaLix.Application.Common.Models.PaginatedList<FeeScheduleLineDto>>> GetFeeScheduleLines(
        Guid feeScheduleId,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        [FromQuery] string? search,
        CancellationToken cancellationToken)
    {
        // Paging defaults match the schedule list: page 1 with 10 rows when the values are
        // omitted.
        var query = new GetFeeScheduleLinesQuery(feeScheduleId, pageNumber ?? 1, pageSize ?? 10, search);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }

    [HttpPost("{feeScheduleId:guid}/lines")]
    [ProducesResponseType(201)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<Guid>> CreateFeeScheduleLine(
        Guid feeScheduleId,
        [FromBody] CreateFeeScheduleLineRequest request,
        CancellationToken cancellationToken)
    {
        // The line is tied to the schedule given in the route, and the body supplies only the
        // line's values.
        var command = new CreateFeeScheduleLineCommand(
            feeScheduleId,
            request.Zip,
            request.CptHcpcs,
            request.Modifier,
            request.FeeAmount,
            request.Rv,
            request.PctcIndicator,
            request.Fee50th,
            request.Fee60th,
            request.Fee70th,
            request.Fee75th,
            request.Fee80th,
            request.Fee85th,
            request.Fee90th,
            request.Fee95th);
        var id = await _sender.Send(command, cancellationToken);
        HttpContext.Items["ApiResponse.Message"] = "Fee schedule line created successfully.";
        // The Location header points at the line list of the parent schedule rather than at a
        // single line, and the body wraps the new id as an object with an id property.
        return CreatedAtAction(nameof(GetFeeScheduleLines), new { feeScheduleId }, new { id });
    }

    [HttpPut("lines/{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> UpdateFeeScheduleLine(
        Guid id,
        [FromBody] UpdateFeeScheduleLineRequest request,
        CancellationToken cancellationToken)
    {
        // A line is found by its own id only, and the route carries no schedule id.
        var command = new UpdateFeeScheduleLineCommand(
            id,
            request.Zip,
            request.CptHcpcs,
            request.Modifier,
            request.FeeAmount,
            request.Rv,
            request.PctcIndicator,
            request.Fee50th,
            request.Fee60th,
            request.Fee70th,
            request.Fee75th,
            request.Fee80th,
            request.Fee85th,
            request.Fee90th,
            request.Fee95th);
        // As in UpdateFeeSchedule, the sent command's outcome is not checked before the 204.
        await _sender.Send(command, cancellationToken);
        HttpContext.Items["ApiResponse.Message"] = "Fee schedule line updated successfully.";
        return NoContent();
    }

    [HttpDelete("lines/{id:guid}")]
    [ProducesResponseType(204)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> DeleteFeeScheduleLine(Guid id, CancellationToken cancellationToken)
    {
        // The delete outcome is not inspected, so 204 follows whenever Send does not throw.
        await _sender.Send(new DeleteFeeScheduleLineCommand(id), cancellationToken);
        HttpContext.Items["ApiResponse.Message"] = "Fee schedule line deleted successfully.";
        return NoContent();
    }

    [HttpGet("templates/lines")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> DownloadLinesTemplate(
        [FromQuery] FeeScheduleLinesTemplateType templateType,
        CancellationToken cancellationToken)
    {
        // templateType is a non-nullable enum, so if it is left out of the query string it binds
        // to the enum's zero value.
        var query = new GetFeeScheduleLinesTemplateQuery(templateType);
        var template = await _sender.Send(query, cancellationToken);
        // The handler supplies the bytes, content type and download file name, and they are sent
        // unchanged.
        return File(template.Content, template.ContentType, template.FileName);
    }

    /// <summary>
    /// Imports fee schedule lines from an uploaded file.
    /// </summary>
    [HttpPost("{id:guid}/lines/import")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<FeeScheduleLineImportResult>> ImportLines(Guid id, IFormFile file, CancellationToken cancellationToken)
    {
        // A missing or zero-length upload is rejected before any copying, here with a plain
        // BadRequest rather than the detail helper used by the other actions.
        if (file == null || file.Length == 0)
            return BadRequest("No file or empty file.");
        // The whole upload is buffered in memory, and the stream is disposed when the action ends,
        // so the handler must finish reading it inside Send.
        await using var stream = new MemoryStream();
        await file.CopyToAsync(stream, cancellationToken);
        // CopyToAsync leaves the position at the end, and without this reset a reader starting at
        // the current position would see no data.
        stream.Position = 0;
        // If the client supplied no file name, "upload.xlsx" is passed instead.
        var command = new ImportFeeScheduleLinesCommand(id, stream, file.FileName ?? "upload.xlsx");
        var result = await _sender.Send(command, cancellationToken);
        // Errors are joined with "; " into one 400 detail, and a null or empty Errors list falls
        // back to the generic failure text.
        if (!result.Success)
            return ControllerResponseHelpers.BadRequestWithDetail(result.Errors?.Count > 0
                ? string.Join("; ", result.Errors)
                : "Fee schedule lines import failed.");
        HttpContext.Items["ApiResponse.Message"] = "Fee schedule lines imported successfully.";
        return Ok(result);
    }

    [HttpGet("templates/import")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        // The fee schedule import template comes from the shared settings bulk-import query,
        // chosen by SettingsImportType.FeeSchedules.
        var query = new GetBulkImportTemplateQuery(SettingsImportType.FeeSchedules);
        var template = await _sender.Send(query, cancellationToken);
        return File(template.Content, template.ContentType, template.FileName);
    }

    [HttpPost("import")]
    [ProducesResponseType(typeof(BulkImportResult), 200)]
    [ProducesResponseType(400)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<BulkImportResult>> BulkImport(IFormFile file, CancellationToken cancellationToken)
    {
        if (file == null || file.Length == 0)
            return ControllerResponseHelpers.BadRequestWithDetail("No file or empty file.");
        // The organization is resolved before the file is copied, so a request with no
        // organization context gets 403 without the upload being read.
        var organizationId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (organizationId == null)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");
        await using var stream = new MemoryStream();
        await file.CopyToAsync(stream, cancellationToken);
        stream.Position = 0;
        // organizationId.Value is read only after the null check above, and the stream is reset to
        // the start exactly as in ImportLines.
        var command = new BulkImportSettingsCommand(SettingsImportType.FeeSchedules, organizationId.Value, stream, file.FileName ?? "upload.xlsx");
        var result = await _sender.Send(command, cancellationToken);
        // On failure the joined errors follow a fixed prefix saying no records were saved, and if
        // there are no errors only "Import failed." is returned.
        if (!result.Success)
            return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.Count > 0
                ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors)
                : "Import failed.");
        // The success message uses the handler's RowsImported count, not a count made here.
        HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} fee schedules imported successfully.";
        return Ok(result);
    }

    [HttpPost("selection")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<FeeScheduleSelectionResult>> GetSelection(
        [FromBody] FeeScheduleSelectionRequest request,
        CancellationToken cancellationToken)
    {
        // The whole request body goes into the query as one object, and a null result is the only
        // case that becomes 404.
        var query = new GetFeeScheduleSelectionQuery(request);
        var result = await _sender.Send(query, cancellationToken);
        if (result == null)
            return ControllerResponseHelpers.NotFoundWithDetail("Fee schedule selection not found.");
        return Ok(result);
    }

    [HttpGet("selection/cpt-fee")]
    [ProducesResponseType(200)]
    public async Task<ActionResult<CptFeeResult>> GetCptFee(
        [FromQuery] Guid feeScheduleId,
        [FromQuery] string cptHcpcs,
        [FromQuery] string? modifier,
        [FromQuery] string? zip,
        [FromQuery] decimal? units,
        CancellationToken cancellationToken)
    {
        // All query-string values pass to the handler without checks here, and modifier, zip and
        // units may be null.
        var query = new GetCptFeeQuery(feeScheduleId, cptHcpcs, modifier, zip, units);
        var result = await _sender.Send(query, cancellationToken);
        return Ok(result);
    }
}
