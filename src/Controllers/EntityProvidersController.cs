using System.Linq;
using MeldaLix.Api.Infrastructure;
using MeldaLix.Api.Models;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.EntityProviders.Commands.CreateEntityProvider;
using MeldaLix.Application.EntityProviders.Commands.DeleteEntityProvider;
using MeldaLix.Application.EntityProviders.Commands.LinkEntityProviders;
using MeldaLix.Application.EntityProviders.Commands.UnlinkEntityProvider;
using MeldaLix.Application.EntityProviders.Commands.UpdateEntityProvider;
using MeldaLix.Application.EntityProviders.Queries.GetEntityProviderDetail;
using MeldaLix.Application.EntityProviders.Queries.GetEntityProviders;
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
public class EntityProvidersController : ControllerBase
    {
        private readonly ISender _sender;
        private readonly ICurrentOrganizationIdProvider _currentOrg;
        public EntityProvidersController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
        {
            _sender = sender;
            _currentOrg = currentOrg;
        }

        /// <summary>
        /// Get rendering providers with filtering, sorting, and pagination.
        /// </summary>
        /// <param name="entityId">Filter by entity ID.</param>
        /// <param name="notLinkedToEntityId">When set, returns only providers not already linked to the specified entity.</param>
        /// <param name="isActive">Filter by active status. If omitted, returns all.</param>
        /// <param name="search">Global text search term across all provider fields.</param>
        /// <param name="searchField">Specific field to search (PhysicianName, NPI, SSN, Specialty, LinkedFacilitiesCount, ClaimCount, Status, Schedule).</param>
        /// <param name="searchFields">
        /// Comma-separated list of fields to scope the global search to (ProviderName,Npi,Ssn,Specialty,LinkedFacilitiesCount,ClaimCount,Status,Schedule).
        /// Default empty (search all fields).
        /// </param>
        /// <param name="sortBy">Field to sort by (physicianName, npi, ssn, specialty, createdOnUtc, modifiedOnUtc, linkedFacilitiesCount, claimCount, status, schedule).</param>
        /// <param name="sortOrder">Sort order (asc or desc).</param>
        /// <param name="filterProviderName">Filter by exact physician name.</param>
        /// <param name="filterNpi">Filter by exact NPI.</param>
        /// <param name="filterProviderType">Filter by exact credential (ProviderCredential enum value).</param>
        /// <param name="filterPrimarySpecialty">Filter by exact specialty (Specialty enum value).</param>
        /// <param name="filterCreatedBy">Filter by creator's user ID.</param>
        /// <param name="filterCreatedFrom">Filter by minimum created date (inclusive).</param>
        /// <param name="filterCreatedTo">Filter by maximum created date (inclusive).</param>
        /// <param name="pageNumber">Page number (1-based). Default: 1.</param>
        /// <param name="pageSize">Page size. Default: 10.</param>
        /// <returns>Paginated list of rendering providers.</returns>
        [HttpGet]
        [ProducesResponseType(typeof(PaginatedList<EntityProviderListItemDto>), 200)]
        public async Task<ActionResult<PaginatedList<EntityProviderListItemDto>>> GetEntityProviders(
            [FromQuery] Guid? entityId,
            [FromQuery] Guid? notLinkedToEntityId,
            [FromQuery] bool? isActive,
            [FromQuery] string? search,
            [FromQuery] string? searchField,
            [FromQuery] string? searchFields,
            [FromQuery] string? sortBy,
            [FromQuery] string? sortOrder,
            [FromQuery] string? filterProviderName,
            [FromQuery] string? filterNpi,
            [FromQuery] ProviderCredential? filterProviderType,
            [FromQuery] Specialty? filterPrimarySpecialty,
            [FromQuery] string? filterCreatedBy,
            [FromQuery] DateTime? filterCreatedFrom,
            [FromQuery] DateTime? filterCreatedTo,
            [FromQuery] int? pageNumber,
            [FromQuery] int? pageSize,
            CancellationToken cancellationToken)
        {
            var query = new GetEntityProvidersQuery(
                entityId,
                notLinkedToEntityId,
                isActive,
                search,
                searchField,
                searchFields,
                sortBy,
                sortOrder,
                filterProviderName,
                filterNpi,
                filterProviderType,
                filterPrimarySpecialty,
                filterCreatedBy,
                filterCreatedFrom,
                filterCreatedTo,
                pageNumber ?? 1,
                pageSize ?? 10);
            var result = await _sender.Send(query, cancellationToken);
            return Ok(result);
        }

        /// <summary>
        /// Get a single rendering provider by ID with full details.
        /// </summary>
        /// <param name="id">Rendering provider (entity-provider link) GUID.</param>
        /// <returns>Provider details including all fields.</returns>
        [HttpGet("{id:guid}")]
        [ProducesResponseType(typeof(EntityProviderDetailDto), 200)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<EntityProviderDetailDto>> GetEntityProvider(Guid id, CancellationToken cancellationToken)
        {
            var result = await _sender.Send(new GetEntityProviderDetailQuery(id), cancellationToken);
            if (result.IsSuccess) return Ok(result.Value);
            return result.Status == Ardalis.Result.ResultStatus.NotFound
                ? ControllerResponseHelpers.NotFoundWithDetail("Provider not found.")
                : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
        }

        /// <summary>
        /// Create a new rendering provider and link it to specified entities.
        /// </summary>
        /// <param name="request">Provider creation request with entity IDs and provider details.</param>
        /// <returns>Created provider ID.</returns>
        [HttpPost]
        [ProducesResponseType(typeof(Guid), 201)]
        [ProducesResponseType(400)]
        [ProducesResponseType(404)]
        public async Task<ActionResult<Guid>> CreateEntityProvider([FromBody] CreateEntityProviderRequest request, CancellationToken cancellationToken)
        {
            var result = await _sender.Send(new CreateEntityProviderCommand(
                request.EntityIds,
                request.ProviderName,
                request.Npi,
                request.Ssn,
                request.Credential,
                request.PrimarySpecialty,
                request.IsActive), cancellationToken);
            if (result.IsSuccess)
            {
                HttpContext.Items["ApiResponse.Message"] = $"Provider with name '{request.ProviderName}' created successfully.";
                return CreatedAtAction(nameof(GetEntityProvider), new { id = result.Value }, result.Value);
            }
            return result.Status == Ardalis.Result.ResultStatus.NotFound
                ? ControllerResponseHelpers.NotFoundWithDetail("Entity or provider not found.")
                : this.BadRequest(result.ValidationErrors);
        }

        /// <summary>
        /// Update a rendering provider and manage entity links.
        /// </summary>
        /// <param name="id">Provider (entity-provider link) GUID.</param>
        /// <param name="request">Provider update request with new entity IDs and details.</param>
        /// <returns>Success or error.</returns>
        [HttpPut("{id:guid}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> UpdateEntityProvider(Guid id, [FromBody] UpdateEntityProviderRequest request, CancellationToken cancellationToken)
        {
            var result = await _sender.Send(new UpdateEntityProviderCommand(
                id,
                request.EntityIds,
                request.ProviderName,
                request.Npi,
                request.Ssn,
                request.Credential,
                request.PrimarySpecialty,
                request.IsActive), cancellationToken);
            if (result.IsSuccess)
            {
                HttpContext.Items["ApiResponse.Message"] = $"Provider with name '{request.ProviderName}' updated successfully.";
                return Ok();
            }
            return result.Status == Ardalis.Result.ResultStatus.NotFound
                ? ControllerResponseHelpers.NotFoundWithDetail("Entity or provider not found.")
                : this.BadRequest(result.ValidationErrors);
        }

        /// <summary>
        /// Delete a rendering provider. Blocked if provider is associated with claims.
        /// </summary>
        /// <param name="id">Provider GUID.</param>
        /// <returns>Success or error.</returns>
        [HttpDelete("{id:guid}")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<IActionResult> DeleteEntityProvider(Guid id, CancellationToken cancellationToken)
        {
            var result = await _sender.Send(new DeleteEntityProviderCommand(id), cancellationToken);
            if (result.IsSuccess)
            {
                HttpContext.Items["ApiResponse.Message"] = "Provider deleted successfully.";
                return Ok();
            }
            if (result.Status == Ardalis.Result.ResultStatus.NotFound)
                return ControllerResponseHelpers.NotFoundWithDetail("Provider not found.");
            if (result.Status == Ardalis.Result.ResultStatus.Conflict)
                return ControllerResponseHelpers.ConflictWithDetail(result.Errors.FirstOrDefault() ?? "Rendering provider cannot be deleted because it is in use.");
            return ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
        }

        /// <summary>
        /// Bulk delete multiple rendering providers by IDs.
        /// </summary>
        /// <param name="request">List of provider GUIDs to delete.</param>
        /// <returns>Success response with deletion summary.</returns>
        [HttpPost("bulk-delete")]
        public async Task<IActionResult> BulkDelete([FromBody] BulkDeleteRequest request, CancellationToken cancellationToken)
        {
            var errors = new List<string>();
            foreach (var id in request.Ids)
            {
                var result = await _sender.Send(new DeleteEntityProviderCommand(id), cancellationToken);
                if (!result.IsSuccess)
                {
                    errors.Add($"Failed to delete {id}.");
                }
            }

            if (errors.Count > 0)
            {
                return ControllerResponseHelpers.BadRequestWithDetail(string.Join(" ", errors));
            }

            HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
            return Ok();
        }

        /// <summary>
        /// Link multiple active providers to a specific entity.
        /// </summary>
        /// <param name="entityId">Entity GUID.</param>
        /// <param name="request">List of rendering provider IDs to link.</param>
        /// <returns>Number of providers linked.</returns>
        [HttpPost("/api/Entities/{entityId:guid}/providers/link")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(400)]
        public async Task<IActionResult> LinkProviders(Guid entityId, [FromBody] LinkEntityProvidersRequest request, CancellationToken cancellationToken)
        {
            var result = await _sender.Send(new LinkEntityProvidersCommand(entityId, request.EntityProviderIds), cancellationToken);
            if (result.IsSuccess)
            {
                HttpContext.Items["ApiResponse.Message"] = $"{result.Value} provider(s) linked successfully.";
                return Ok(result.Value);
            }

            return result.Status == Ardalis.Result.ResultStatus.NotFound
                ? ControllerResponseHelpers.NotFoundWithDetail("Entity or provider not found.")
                : this.BadRequest(result.ValidationErrors);
        }

        /// <summary>
        /// Unlink a rendering provider from an entity. Fails if provider has claims.
        /// </summary>
        /// <param name="entityId">Entity GUID.</param>
        /// <param name="providerId">Rendering provider GUID.</param>
        /// <returns>Success or error.</returns>
        [HttpDelete("/api/Entities/{entityId:guid}/providers/{providerId:guid}/link")]
        [ProducesResponseType(200)]
        [ProducesResponseType(404)]
        [ProducesResponseType(409)]
        public async Task<IActionResult> UnlinkProvider(Guid entityId, Guid providerId, CancellationToken cancellationToken)
        {
            var result = await _sender.Send(new UnlinkEntityProviderCommand(entityId, providerId), cancellationToken);
            if (result.IsSuccess)
            {
                HttpContext.Items["ApiResponse.Message"] = "Provider unlinked successfully.";
                return Ok();
            }
            if (result.Status == Ardalis.Result.ResultStatus.NotFound)
                return ControllerResponseHelpers.NotFoundWithDetail("Provider link not found.");
            if (result.Status == Ardalis.Result.ResultStatus.Conflict)
                return ControllerResponseHelpers.ConflictWithDetail(result.Errors.FirstOrDefault() ?? "Provider cannot be unlinked.");
            return ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
        }

        /// <summary>
        /// Download import template for bulk import of providers.
        /// </summary>
        /// <returns>Excel file template.</returns>
        [HttpGet("templates/import")]
        [ProducesResponseType(200)]
        public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
        {
            var response = await _sender.Send(new GetBulkImportTemplateQuery(SettingsImportType.Providers), cancellationToken);
            return File(response.Content, response.ContentType, response.FileName);
        }

        /// <summary>
        /// Import providers from an Excel file.
        /// </summary>
        /// <param name="file">Excel file containing provider data.</param>
        [HttpPost("import")]
        [ProducesResponseType(typeof(BulkImportResult), 200)]
        [ProducesResponseType(400)]
        [Consumes("multipart/form-data")]
        public async Task<ActionResult<BulkImportResult>> BulkImport(IFormFile? file, CancellationToken cancellationToken)
        {
            if (file == null || file.Length == 0)
            {
                return BadRequest("No file or empty file.");
            }

            var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
            if (orgId == null)
            {
                return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");
            }

            await using var ms = new MemoryStream();
            await file.CopyToAsync(ms, cancellationToken);
            ms.Position = 0;

            var result = await _sender.Send(
                new BulkImportSettingsCommand(SettingsImportType.Providers, orgId.Value, ms, file.FileName ?? "upload.xlsx"),
                cancellationToken);

            if (!result.Success)
            {
                var msg = result.Errors.Count > 0
                    ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors)
                    : "Import failed.";
                return ControllerResponseHelpers.BadRequestWithDetail(msg);
            }

            HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} providers imported successfully.";
            return Ok(result);
        }
    }
