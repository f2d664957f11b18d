using Ardalis.Result;
using static MeldaLix.Api.Infrastructure.ControllerResponseHelpers;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.EntityFeeSchedules.Commands.DeleteEntityFeeSchedule;
using MeldaLix.Application.EntityFeeSchedules.Commands.UpsertEntityFeeSchedule;
using MeldaLix.Application.EntityFeeSchedules.Queries.GetAvailableEntitiesForFeeSchedule;
using MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeSchedule;
using MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeScheduleCustomLines;
using MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeSchedules;
using MeldaLix.Domain.Enums;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
namespace MeldaLix.Api.Controllers;
/// <summary>Entity fee schedule. Create and update in one action; one schedule per entity.</summary>
[ApiController]
[Route("api/entities/{entityId:guid}/fee-schedule")]
[Authorize]
public class EntityFeeSchedulesController : ControllerBase
{
    private readonly ISender _sender;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public EntityFeeSchedulesController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }
    /// <summary>Paginated list of entity fee schedules. Search filters by name/DBA; filters by entity name, DBA, type, strategies, createdBy, createdDate range. Pagination. searchField: single field=value&var=; searchFields: multi-field f1=v1&f2=v2 with logicalOp and/or/not. Multi-field uses 'apply to' form (unmapped values apply to all). sortBy: EntityName, Dba, EntityType, BillableStrategy, ExpectedStrategy, BillableMedicarePercent, ExpectedMedicarePercent, CreatedDate.</summary>
    [HttpGet("/api/entities/fee-schedules")]
    [ProducesResponseType(typeof(PaginatedList<EntityFeeScheduleListItemDto>), 200)]
    public async Task<ActionResult<PaginatedList<EntityFeeScheduleListItemDto>>> GetList(
        [FromQuery] string? search = null,
        [FromQuery] string? searchField = null,
        [FromQuery] string? searchFields = null,
        [FromQuery] string? sortBy = null,
        [FromQuery] string? sortOrder = null,
        [FromQuery] string? filterEntityName = null,
        [FromQuery] string? filterDba = null,
        [FromQuery] EntityType? filterEntityType = null,
        [FromQuery] CommercialInStrategy? filterBillableStrategy = null,
        [FromQuery] CommercialInStrategy? filterExpectedStrategy = null,
        [FromQuery] string? filterCreatedBy = null,
        [FromQuery] DateTime? filterCreatedFrom = null,
        [FromQuery] DateTime? filterCreatedTo = null,
        [FromQuery] int? pageNumber = null,
        [FromQuery] int? pageSize = null,
        CancellationToken cancellationToken = default)
    {
        var result = await _sender.Send(
            new GetEntityFeeSchedulesQuery(search, searchField, searchFields, sortBy, sortOrder, filterEntityName, filterDba,
                filterEntityType, filterBillableStrategy, filterExpectedStrategy, filterCreatedBy,
                filterCreatedFrom, filterCreatedTo, pageNumber ?? 1, pageSize ?? 10),
            cancellationToken);
        return Ok(result);
    }

    /// <summary>Entities (name + DBA) in org that do not yet have a fee schedule. Used to populate "Add fee schedule" dropdown.</summary>
    [HttpGet("/api/entities/fee-schedules/available-entities")]
    [ProducesResponseType(typeof(List<AvailableEntityDto>), 200)]
    public async Task<ActionResult<List<AvailableEntityDto>>> GetAvailableEntities(CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetAvailableEntitiesForFeeScheduleQuery(), cancellationToken);
        return Ok(result);
    }

    /// <summary>Get the fee schedule for the given entity.</summary>
    [HttpGet]
    [ProducesResponseType(typeof(EntityFeeScheduleDto), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<EntityFeeScheduleDto>> Get(Guid entityId,CancellationToken cancellationToken)
    {
        var result = await _sender.Send(
            new GetEntityFeeScheduleQuery(entityId),
            cancellationToken);
        if (result.IsSuccess)
            return Ok(result.Value);
        return result.Status == ResultStatus.NotFound
            ? NotFoundWithDetail("Entity not found.")
            : BadRequestWithDetail("Invalid request.");
    }

    /// <summary>
    /// Create or update the fee schedule for the entity (one per entity).
    /// Content-Type: multipart/form-data. Optional: upload PDF/Excel per column type; automatically parsed into line items then discarded.
    /// Send fields as optional form fields.
    /// </summary>
    [HttpPut]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(403)]
    [ProducesResponseType(404)]
    [RequestSizeLimit(20_000_000)]
    public async Task<IActionResult> Upsert(
        Guid entityId,
        [FromForm] CommercialInStrategy billableCommercialInStrategy,
        [FromForm] decimal? billableMedicarePercent,
        [FromForm] CommercialInStrategy expectedCommercialInStrategy,
        [FromForm] decimal? expectedMedicarePercent,
        [FromForm] bool failIfExists,
        [FromForm] IFormFile? billableCustomFile,
        [FromForm] IFormFile? expectedCustomFile,
        CancellationToken cancellationToken)
    {
        var organizationId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (!organizationId.HasValue)
            return ForbidWithDetail("Organization context required.");

        await using var billableStream = billableCustomFile != null && billableCustomFile.Length > 0
            ? billableCustomFile.OpenReadStream()
            : null;
        await using var expectedStream = expectedCustomFile != null && expectedCustomFile.Length > 0
            ? expectedCustomFile.OpenReadStream()
            : null;

        var command = new UpsertEntityFeeScheduleCommand(
            entityId,
            organizationId.Value,
            billableCommercialInStrategy,
            billableMedicarePercent,
            expectedCommercialInStrategy,
            expectedMedicarePercent,
            failIfExists,
            billableStream,
            billableCustomFile?.FileName,
            expectedStream,
            expectedCustomFile?.FileName);

        var result = await _sender.Send(command, cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Fee schedule saved successfully.";
            return Ok();
        }
        if (result.Status == ResultStatus.NotFound)
            return NotFoundWithDetail("Entity not found.");
        return BadRequestWithDetail(string.Join("; ", result.ValidationErrors.Select(e => e.ErrorMessage)));
    }

    /// <summary>Delete the fee schedule for the entity.</summary>
    [HttpDelete]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> Delete(Guid entityId, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new DeleteEntityFeeScheduleCommand(entityId), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Fee schedule deleted successfully.";
            return Ok();
        }
        return NotFoundWithDetail("Fee schedule not found.");
    }

    /// <summary>Download CSV template for custom fee schedule lines (payerName, placeOfServiceId, serviceTypeCodes (pipe-delimited), amountCharged, amountAllowed, notes).</summary>
    [HttpGet("/api/entities/fee-schedules/custom-template")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> GetCustomTemplate(
        [FromServices] ICustomFeeScheduleParser parser,
        CancellationToken cancellationToken)
    {
        var template = await parser.GetTemplateAsync(cancellationToken);
        return File(template.Content, template.ContentType, template.FileName);
    }

    /// <summary>Get current custom line items for the schedule (for populating update form). kind = 0 (BillableCommercialIn) or 1 (ExpectedCommercialIn).</summary>
    [HttpGet("custom-lines/{kind}")]
    [ProducesResponseType(typeof(List<EntityFeeScheduleCustomLineDto>), 200)]
    [ProducesResponseType(404)]
    public async Task<ActionResult<List<EntityFeeScheduleCustomLineDto>>> GetCustomLines(
        Guid entityId,
        EntityFeeScheduleAmountKind kind,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetEntityFeeScheduleCustomLinesQuery(entityId, kind), cancellationToken);
        if (result.IsSuccess)
            return Ok(result.Value);
        return NotFoundWithDetail("Fee schedule not found.");
    }
}
