/*
 * Exposes fee schedule operations over HTTP by turning each request into a MediatR query or
 * command and mapping the returned Result onto a status code. Read endpoints pass the handler's
 * Value straight through with 200. Clone, create and line creation answer 201 with a Location
 * header that points at GetById. Failures become 404 or a problem response. The controller keeps
 * no state of its own between calls. The two request records at the end are the body shapes that
 * Clone and CreateLine copy field by field into their commands.
 */
using MeldaLix.Application.Commands.FeeSchedules;
using MeldaLix.Application.Queries.FeeSchedules;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// API endpoints for Medicare Fee Schedules
/// Clone changes for fee reduction (+5% multiplier)
/// </summary>
[Authorize]
[Route("api/v1/fee-schedules")]
public partial class FeeSchedulesController : ControllerBase
{
    /// <summary>
    /// Search fee schedules with lines
    /// </summary>
    [HttpPost("search")]
    public async Task<IActionResult> Search(
        [FromBody] SearchFeeSchedulesQuery query,
        CancellationToken ct = default)
    {
        // The bound body is sent to its handler unchanged, so paging and filters come entirely
        // from the client.
        var result = await _sender.Send(query, ct);
        // Only Value is returned. The Result's status and errors are not read, so the response is
        // 200 whatever the handler reports.
        return Ok(result.Value);
    }

    /// <summary>
    /// Search all fee schedule lines (marketplace view)
    /// </summary>
    [HttpPost("lines/search")]
    public async Task<IActionResult> SearchLines(
        [FromBody] SearchFeeScheduleLinesQuery query,
        CancellationToken ct = default)
    {
        var result = await _sender.Send(query, ct);
        return Ok(result.Value);
    }

    /// <summary>
    /// Get print preview data for a fee schedule (for PDF generation)
    /// </summary>
    [HttpGet("{id:guid}/print-preview")]
    public async Task<IActionResult> GetPrintPreview(Guid id, CancellationToken ct = default)
    {
        var result = await _sender.Send(new GetFeeSchedulePrintPreviewQuery { FeeScheduleId = id }, ct);
        // A null Value is the only signal for a missing schedule and maps to 404. Any other
        // outcome returns the preview data.
        return result.Value != null ? Ok(result.Value) : NotFound();
    }

    /// <summary>
    /// Clone fee schedule for modification - Fee Reduction Clone
    /// Creates new schedule with specific update values (+5% multiplier default)
    /// </summary>
    [HttpPost("{id:guid}/clone")]
    public async Task<IActionResult> Clone(
        Guid id,
        [FromBody] UpdateFeeScheduleRequest? request,
        CancellationToken ct = default)
    {
        // The body may be absent. Each ?. then yields null, so every setting on the command is
        // null and only ScheduleId is set. Value-type fields such as MultiplierPct are lifted to
        // nullable by ?., which means the command's properties must accept null.
        var command = new CloneFeeScheduleCommand
        {
            ScheduleId = id,
            ScheduleCode = request?.ScheduleCode,
            Category = request?.Category,
            State = request?.State,
            GeoType = request?.GeoType,
            GeoCode = request?.GeoCode,
            GeoName = request?.GeoName,
            BillingType = request?.BillingType,
            Years = request?.Years,
            Quarters = request?.Quarters,
            CalculationModel = request?.CalculationModel,
            AdoptFeeScheduleId = request?.AdoptFeeScheduleId,
            MultiplierPct = request?.MultiplierPct,
            FallbackCategory = request?.FallbackCategory,
            Status = request?.Status,
            Source = request?.Source,
            Notes = request?.Notes
        };
        var result = await _sender.Send(command, ct);

        // Any null Value becomes 404, whatever the handler's reason was, and its errors are
        // discarded.
        if (result.Value == null) return NotFound();

        // The Location header is built from the GetById route using the new schedule's id. The
        // body carries only Id, ScheduleCode and Message, not the whole handler result.
        return CreatedAtAction(nameof(GetFeeScheduleById), new { id = result.Value.Id },
            new { result.Value.Id, result.Value.ScheduleCode, result.Value.Message });
    }

    /// <summary>
    /// Get all available tenants (for admin/marketplace view)
    /// </summary>
    [HttpGet("tenants")]
    public async Task<IActionResult> GetTenants(CancellationToken ct = default)
    {
        // The query carries no parameters and the response is not filtered by the caller.
        var result = await _sender.Send(new GetTenantListQuery(), ct);
        return Ok(result.Value);
    }

    /// <summary>
    /// Get unique states across all tenants (for State + Category dropdown)
    /// </summary>
    [HttpGet("states")]
    public async Task<IActionResult> GetStates(CancellationToken ct = default)
    {
        var result = await _sender.Send(new GetStateListQuery(), ct);
        return Ok(result.Value);
    }

}

/// <summary>
/// Request model for updating a fee schedule
/// </summary>
public record UpdateFeeScheduleRequest(
    string ScheduleCode,
    FeeScheduleCategory Category,
    string? State,
    FeeScheduleGeoType GeoType,
    string GeoCode,
    string GeoName,
    BillingType BillingType,
    List<int> Years,
    List<int> Quarters,
    CalculationModel CalculationModel,
    string? AdoptFeeScheduleId,
    decimal MultiplierPct,
    FeeScheduleCategory? FallbackCategory,
    FeeScheduleStatus Status,
    string? Source = null,
    string? Notes = null);

/// <summary>
/// Request model for creating a fee schedule line
/// </summary>
public record CreateFeeScheduleLineRequest(
    string Zip,
    string CptHcpcs,
    string Modifier,
    decimal FeeAmount,
    decimal? Rv,
    PctcIndicator? PctcIndicator,
    decimal? Fee50th = null,
    decimal? Fee60th = null,
    decimal? Fee70th = null,
    decimal? Fee75th = null,
    decimal? Fee80th = null,
    decimal? Fee85th = null,
    decimal? Fee90th = null,
    decimal? Fee95th = null);
