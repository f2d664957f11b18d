using MeldaLix.Api.Infrastructure;
using MeldaLix.Api.Models;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Entities.Commands.CreateEntity;
using MeldaLix.Application.Entities.Commands.DeleteEntity;
using MeldaLix.Application.Entities.Commands.UpdateEntity;
using MeldaLix.Application.Entities.Queries.GetEntities;
using MeldaLix.Application.Entities.Queries.GetEntityDetail;
using MeldaLix.Application.Settings.Commands.BulkImport;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MeldaLix.Domain.Enums;
using Ardalis.Result;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Entities API creates the clients (your company plus buildings/other companies you work with) so each client can have its own providers, locations, and payer setups — and so everything else stays organized by client. Use GET /api/entities to list with optional search, sort one column at a time (sortBy, sortOrder: asc or desc), and dropdown filters (filterLegalName, filterDba, filterTaxId, filterGroupNpi, filterType, filterCreatedBy, filterCreatedFrom, filterCreatedTo). GET /api/entities/{id} gets one entity for edit form; returns 404 if not found. POST /api/entities creates an entity; status is optional. PUT /api/entities/{id} updates an entity. GET /api/entities/templates/import downloads the Excel template for bulk import of entities. POST /api/entities/import accepts a multipart/form-data upload (field name "file") with the template Excel; returns BulkImportResult with validation and import stats. Bulk import is all-or-nothing: if the import fails, no rows are saved and the response lists the errors ("Import failed — no records were saved. Please fix the errors below and re-upload: ...").
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class EntitiesController : ControllerBase
{
    private readonly ISender _sender;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public EntitiesController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

        /// <summary>
        /// Searches and sorts entities with optional filters. One column sort at a time.
        /// </summary>
        /// <remarks>
        /// Use search or searchField/searchFields to search. Sort one column at a time via sortBy and sortOrder.
        /// Dropdown filters: filterLegalName, filterDba, filterTaxId, filterGroupNpi, filterType, filterCreatedBy, filterCreatedFrom, filterCreatedTo.
        /// Omit OrganizationId to infer from sign-in.
        /// </remarks>
        [HttpGet]
        [ProducesResponseType(typeof(PaginatedList<EntityListItemDto>), 200)]
        public async Task<ActionResult<PaginatedList<EntityListItemDto>>> GetEntities(
            [FromQuery] EntityStatus? status,
            [FromQuery] string? search,
            [FromQuery] string? searchField,
            [FromQuery] string? searchFields,
            [FromQuery] string? sortBy,
            [FromQuery] string? sortOrder,
            [FromQuery] string? filterLegalName,
            [FromQuery] string? filterDba,
            [FromQuery] string? filterTaxId,
            [FromQuery] string? filterGroupNpi,
            [FromQuery] EntityType? filterType,
            [FromQuery] string? filterCreatedBy,
            [FromQuery] DateTime? filterCreatedFrom,
            [FromQuery] DateTime? filterCreatedTo,
            [FromQuery] Guid? OrganizationId,
            [FromQuery] Guid? entityProviderId,
            [FromQuery] Guid? entityLocationId,
            [FromQuery] int? pageNumber,
            [FromQuery] int? pageSize,
            CancellationToken cancellationToken)
        {
            var organizationId = await this.ResolveOrganizationIdAsync(_currentOrg, OrganizationId, cancellationToken);
            var result = await _sender.Send(new GetEntitiesQuery(
                status,
                search,
                searchField,
                searchFields,
                sortBy,
                sortOrder,
                filterLegalName,
                filterDba,
                filterTaxId,
                filterGroupNpi,
                filterType,
                filterCreatedBy,
                filterCreatedFrom,
                filterCreatedTo,
                organizationId,
                entityProviderId,
                entityLocationId,
                pageNumber ?? 1,
                pageSize ?? 10), cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Gets a single entity by ID for edit form.
        /// </summary>
        /// <remarks>
        /// Returns full entity details including contact and phone for populating the edit form.
        /// </remarks>
        [HttpGet("{id:guid}")]
        [ProducesResponseType(typeof(EntityDetailDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<EntityDetailDto>> GetEntity(Guid id, CancellationToken cancellationToken)
        {
            var result = await _sender.Send(new GetEntityDetailQuery(id), cancellationToken);
            if (result.IsSuccess)
                return Ok(result.Value);

            return result.Status == ResultStatus.NotFound
                ? ControllerResponseHelpers.NotFoundWithDetail("Entity not found.")
                : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
        }

        /// <summary>
        /// Creates a new entity (type, NPI, tax ID). Requires organization context.
        /// </summary>
        [HttpPost]
        [ProducesResponseType(typeof(Guid), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<Guid>> CreateEntity([FromBody] CreateEntityRequest request, CancellationToken cancellationToken)
        {
            var organizationId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
            if (!organizationId.HasValue)
                return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

            var status = request.Status ?? EntityStatus.Active;

            var result = await _sender.Send(new CreateEntityCommand(
                request.LegalName,
                request.Dba,
                request.GroupNpi,
                request.TaxId,
                request.Type,
                request.Specialties ?? new List<Specialty>(),
                request.StateLicensedFacilityType,
                request.OtherTypeDescription,
                organizationId.Value,
                status,
                request.ContactName,
                request.ContactRole,
                request.ContactEmail,
                request.ContactPhone), cancellationToken);

            if (result.IsSuccess)
            {
                HttpContext.Items["ApiResponse.Message"] = $"Entity with legal name '{request.LegalName}' created successfully.";
                return CreatedAtAction(nameof(GetEntity), new { id = result.Value }, result.Value);
            }
            if (result.Status == ResultStatus.NotFound)
                return ControllerResponseHelpers.NotFoundWithDetail("Entity not found.");
            return BadRequest(result.ValidationErrors);
        }

        /// <summary>
        /// Updates an existing entity by ID. Requires organization context.
        /// </summary>
        [HttpPut("{id:guid}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(403)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> UpdateEntity(Guid id, [FromBody] UpdateEntityRequest request, CancellationToken cancellationToken)
        {
            var organizationId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
            if (!organizationId.HasValue)
                return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

            var result = await _sender.Send(new UpdateEntityCommand(
                id,
                request.LegalName,
                request.Dba,
                request.GroupNpi,
                request.TaxId,
                request.Type,
                request.Specialties ?? new List<Specialty>(),
                request.StateLicensedFacilityType,
                request.OtherTypeDescription,
                organizationId.Value,
                request.Status,
                request.ContactName,
                request.ContactRole,
                request.ContactEmail,
                request.ContactPhone), cancellationToken);

            if (result.IsSuccess)
            {
                HttpContext.Items["ApiResponse.Message"] = $"Entity with legal name '{request.LegalName}' updated successfully.";
                return Ok();
            }
            if (result.Status == ResultStatus.NotFound)
                return ControllerResponseHelpers.NotFoundWithDetail("Entity not found.");
            return BadRequest(result.ValidationErrors);
        }

        /// <summary>
        /// Deletes an entity by ID.
        /// </summary>
        [HttpDelete("{id:guid}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        [ProducesResponseType(400)]
        public async Task<IActionResult> DeleteEntity(Guid id, CancellationToken cancellationToken)
        {
            var result = await _sender.Send(new DeleteEntityCommand(id), cancellationToken);
            if (result.IsSuccess)
            {
                HttpContext.Items["ApiResponse.Message"] = "Entity deleted successfully.";
                return Ok();
            }
            if (result.Status == ResultStatus.NotFound)
                return ControllerResponseHelpers.NotFoundWithDetail("Entity not found.");
            if (result.Status == ResultStatus.Conflict)
                return ControllerResponseHelpers.ConflictWithDetail(result.Errors.FirstOrDefault() ?? "Entity cannot be deleted because it is in use.");
            return BadRequest(result.ValidationErrors);
        }

    /// <summary>
    /// Bulk deletes entities by IDs. Failures do not abort other deletes.
    /// </summary>
    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete([FromBody] BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        var errors = new List<string>();
        foreach (var id in request.Ids)
        {
            var result = await _sender.Send(new DeleteEntityCommand(id), cancellationToken);
            if (!result.IsSuccess)
                errors.Add($"Failed to delete {id}.");
        }
        if (errors.Count > 0)
            return ControllerResponseHelpers.BadRequestWithDetail(string.Join(" ", errors));
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    /// <summary>
    /// Downloads the Entities bulk import Excel template.
    /// </summary>
    [HttpGet("templates/import")]
    [ProducesResponseType(200)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        var response = await _sender.Send(new GetBulkImportTemplateQuery(SettingsImportType.Entities), cancellationToken);
        return File(response.Content, response.ContentType, response.FileName);
    }

    /// <summary>
    /// Imports entities from an Excel file (multipart/form-data, field name "file"). Returns the import result, or the validation/import errors. Use the template from DownloadImportTemplate.
    /// </summary>
    [HttpPost("import")]
    [ProducesResponseType(typeof(BulkImportResult), 200)]
    [ProducesResponseType(400)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<BulkImportResult>> BulkImport(IFormFile file, CancellationToken cancellationToken)
    {
        if (file == null || file.Length == 0)
            return BadRequest("No file or empty file.");

        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (!orgId.HasValue)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

        using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        ms.Position = 0;
        var result = await _sender.Send(new BulkImportSettingsCommand(SettingsImportType.Entities, orgId.Value, ms, file.FileName ?? "upload.xlsx"), cancellationToken);
        if (!result.Success)
        {
            var detail = result.Errors.Count > 0
                ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors)
                : "Import failed.";
            return ControllerResponseHelpers.BadRequestWithDetail(detail);
        }
        HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} entities imported successfully.";
        return Ok(result);
    }
}
