/*
 * Exposes the payer HTTP endpoints by turning route, query and body input into MediatR queries and
 * commands sent through ISender, then mapping each handler's result to an HTTP response. The list
 * endpoint resolves its organization from an optional query value together with the
 * current-organization provider. Create, update and import instead require the provider to yield
 * an organization and return a forbid response when it does not. Detail, impact and delete send
 * only the payer id. Successful writes store a user-facing message under the "ApiResponse.Message"
 * key in HttpContext.Items, and private helpers copy request contact lists into command item
 * records.
 */
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Payers.Commands.CreatePayer;
using MeldaLix.Application.Payers.Commands.DeletePayer;
using MeldaLix.Application.Payers.Commands.UpdatePayer;
using MeldaLix.Api.Models;
using MeldaLix.Application.Payers.Queries.GetPayerDetail;
using MeldaLix.Application.Payers.Queries.GetPayers;
using MeldaLix.Application.Payers.Queries.GetPayerPlanDeletionImpact;
using MeldaLix.Domain.Enums;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Application.Settings.Commands.BulkImport;
using MeldaLix.Application.Settings.Queries.GetBulkImportTemplate;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Payers CRUD. Organization from current org when omitted.
/// Returns are structured for easier alteration for other modules:
/// - Create → id (201 Created)
/// - Update → no body (200 OK)
/// - Delete → no body (200 OK)
/// - Get detail → single entity shape
/// - List → PaginatedList (data, total, page, pageSize, totalPages)
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class PayersController : ControllerBase
{
    /// <summary>
    /// Every action dispatches through this sender, so handlers for each query and command must be
    /// registered with MediatR.
    /// </summary>
    private readonly ISender _sender;
    /// <summary>
    /// Read directly by create, update and import, and passed to the organization resolver by the
    /// list endpoint.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public PayersController(ISender sender, ICurrentOrganizationIdProvider currentOrg)
    {
        _sender = sender;
        _currentOrg = currentOrg;
    }

    /// <summary>List payers (PaginatedList). Filters: status, search, searchField, sortBy (payerId|payerName|payerEntityType|insuranceSubCategory|aliases|status|currentPlanNames|createdOn|createdBy); Optional filters: filterPayerName, filterPayerAliases, filterPayerEntityType, filterInsuranceSubCategory, filterCreatedBy; filterCreatedFrom, filterCreatedTo, sortOrder, OrganizationId (query optional; when omitted use org from JWT).</summary>
    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<PayerListItemDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<PaginatedList<PayerListItemDto>>> GetPayers(
        [FromQuery] PayerStatus? status,
        [FromQuery] string? search,
        [FromQuery] string? searchField,
        [FromQuery] string? searchFields,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterPayerName,
        [FromQuery] string? filterPayerAliases,
        [FromQuery] PayerEntityType? filterPayerEntityType,
        [FromQuery] PlanCategory? filterInsuranceSubCategory,
        [FromQuery] string? filterCreatedBy,
        [FromQuery] DateTime? filterCreatedFrom,
        [FromQuery] DateTime? filterCreatedTo,
        [FromQuery] Guid? OrganizationId,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken = default)
    {
        // The optional OrganizationId query value goes to the controller-extension resolver along
        // with the provider, and only the resolved id reaches the query.
        var resolvedOrgId = await this.ResolveOrganizationIdAsync(_currentOrg, OrganizationId, cancellationToken).ConfigureAwait(false);
        // Filters and sort strings pass through as raw text for the handler to interpret, and
        // searchField and searchFields are both forwarded. Missing paging falls back to page 1 and
        // size 10, so "?pageSize=25" yields PageNumber 1, PageSize 25.
        var query = new GetPayersQuery(
            Status: status,
            SearchText: search,
            SearchField: searchField,
            SearchFields: searchFields,
            SortBy: sortBy,
            SortOrder: sortOrder,
            FilterPayerName: filterPayerName,
            FilterPayerAliases: filterPayerAliases,
            FilterPayerEntityType: filterPayerEntityType,
            FilterInsuranceSubCategory: filterInsuranceSubCategory,
            FilterCreatedBy: filterCreatedBy,
            FilterCreatedFrom: filterCreatedFrom,
            FilterCreatedTo: filterCreatedTo,
            OrganizationId: resolvedOrgId,
            PageNumber: pageNumber ?? 1,
            PageSize: pageSize ?? 10);
        // The paginated result goes straight into a 200 response, with no failure branch here.
        var result = await _sender.Send(query, cancellationToken).ConfigureAwait(false);
        return Ok(result);
    }

    /// <summary>Get payer by ID with full detail (addresses, phones, emails, plans, audits). Scoped to current org (X-Organization-Id or JWT).</summary>
    [HttpGet("{id:guid}")]
    [ProducesResponseType(typeof(PayerDetailDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PayerDetailDto>> GetPayer(Guid id, CancellationToken cancellationToken)
    {
        // No organization id is passed from this action, so any scoping comes from the handler.
        var result = await _sender.Send(new GetPayerDetailQuery(id), cancellationToken).ConfigureAwait(false);
        if (result.IsSuccess)
            return Ok(result.Value);
        // Only NotFound becomes a 404; any other failure status collapses into a 400 with a fixed
        // message, and the handler's own errors are not returned.
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Payer not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    /// <summary>Get impact summary for deleting selected plans from a payer. Scoped to current org.</summary>
    [HttpGet("{id:guid}/plan-deletion-impact")]
    [ProducesResponseType(typeof(PayerPlanDeletionImpactDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<PayerPlanDeletionImpactDto>> GetPayerPlanDeletionImpact(
        Guid id,
        CancellationToken cancellationToken)
    {
        // Same result-to-response mapping as the detail endpoint: success gives 200, NotFound
        // gives 404, and anything else gives a generic 400.
        var result = await _sender.Send(new GetPayerPlanDeletionImpactQuery(id), cancellationToken).ConfigureAwait(false);
        if (result.IsSuccess)
            return Ok(result.Value);
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Payer not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    /// <summary>Create payer. Sets X-ApiResponse-Message. Optional planIds, status, addresses, phoneNumbers, emails.</summary>
    [HttpPost]
    [ProducesResponseType(typeof(Guid), StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<Guid>> CreatePayer(
        [FromBody] CreatePayerRequest request,
        CancellationToken cancellationToken)
    {
        // Unlike the list endpoint, no query parameter is consulted, so the caller cannot choose
        // the organization for a create.
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken).ConfigureAwait(false);
        if (orgId is null)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

        // An omitted status defaults to Active before the command is built.
        var status = request.Status ?? PayerStatus.Active;
        // The mapping helpers keep null lists as null, so the handler can tell an omitted
        // collection from an empty one.
        var result = await _sender.Send(
            new CreatePayerCommand(
                request.PayerName,
                request.Aliases,
                request.EntityType,
                request.InsuranceSubCategory,
                orgId.Value,
                status,
                request.PlanIds,
                MapAddresses(request.Addresses),
                MapPhoneNumbers(request.PhoneNumbers),
                MapEmails(request.Emails)),
            cancellationToken).ConfigureAwait(false);

        if (result.IsSuccess)
        {
            // The message echoes the name from the request body, not a value read back from
            // storage.
            HttpContext.Items["ApiResponse.Message"] = "Payer with name '" + request.PayerName + "' created successfully.";
            // Produces a 201 whose Location header points at the GetPayer route for the new id,
            // with the id itself as the body.
            return CreatedAtAction(
                nameof(GetPayer),
                new { id = result.Value },
                result.Value);
        }

        // For any failure other than NotFound, the body is the result's ValidationErrors
        // collection rather than its Errors.
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Payer not found.")
            : BadRequest(result.ValidationErrors);
    }

    /// <summary>Update payer. Sets X-ApiResponse-Message. Payer name immutable. Optional planIdsToAdd, planIdsToRemove, status, addresses, phoneNumbers, emails.</summary>
    [HttpPut("{id:guid}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdatePayer(
        Guid id,
        [FromBody] UpdatePayerRequest request,
        CancellationToken cancellationToken)
    {
        // Same organization requirement as create; without one, the command is never sent.
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken).ConfigureAwait(false);
        if (orgId is null)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

        // Status stays nullable here, unlike create, and plan links are sent as separate add and
        // remove id lists rather than a full replacement set.
        var result = await _sender.Send(
            new UpdatePayerCommand(
                id,
                request.PayerName,
                request.Aliases,
                request.EntityType,
                request.InsuranceSubCategory,
                request.Status,
                orgId.Value,
                request.PlanIdsToAdd,
                request.PlanIdsToRemove,
                MapAddresses(request.Addresses),
                MapPhoneNumbers(request.PhoneNumbers),
                MapEmails(request.Emails)),
            cancellationToken).ConfigureAwait(false);

        if (result.IsSuccess)
        {
            // The message uses the request's PayerName, whatever value the client supplied.
            HttpContext.Items["ApiResponse.Message"] = "Payer with name '" + request.PayerName + "' updated successfully.";
            return Ok();
        }
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Payer not found.")
            : BadRequest(result.ValidationErrors);
    }

    /// <summary>Soft-delete payer. Fails if in use (409). Sets X-ApiResponse-Message.</summary>
    [HttpDelete("{id:guid}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status409Conflict)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> DeletePayer(Guid id, CancellationToken cancellationToken)
    {
        // Only the id is sent, so the controller does no organization check before deleting.
        var result = await _sender.Send(new DeletePayerCommand(id), cancellationToken).ConfigureAwait(false);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Payer deleted successfully.";
            return Ok();
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Payer not found.");
        // Conflict maps to 409 and uses the handler's first error text when there is one,
        // otherwise a fixed fallback.
        if (result.Status == Ardalis.Result.ResultStatus.Conflict)
            return ControllerResponseHelpers.ConflictWithDetail(result.Errors.FirstOrDefault() ?? "Payer cannot be deleted because it is in use.");
        // Every remaining failure status becomes a 400 carrying the validation errors.
        return BadRequest(result.ValidationErrors);
    }

    /// <summary>Bulk delete payers by IDs. Returns 400 listing the failed IDs if any delete fails.</summary>
    [HttpPost("bulk-delete")]
    public async Task<IActionResult> BulkDelete(
        [FromBody] BulkDeleteRequest request,
        CancellationToken cancellationToken)
    {
        // Collects one message per failed id so every id is attempted before responding.
        var errors = new List<string>();
        // Ids are deleted one by one with separate commands, and the controller does not undo
        // earlier deletions when a later one fails.
        foreach (var id in request.Ids)
        {
            var result = await _sender.Send(new DeletePayerCommand(id), cancellationToken).ConfigureAwait(false);
            // Any non-success status, whether not found, conflict or invalid, is recorded the same
            // way, and the handler's reason is dropped.
            if (!result.IsSuccess)
                errors.Add($"Failed to delete {id}.");
        }

        // For ids A, B and C where only B fails, the response is a 400 reading "Failed to delete
        // B." while A and C stay deleted.
        if (errors.Count > 0)
            return ControllerResponseHelpers.BadRequestWithDetail(string.Join(" ", errors));

        // Using the requested count is accurate only because this line runs just when every delete
        // succeeded. An empty id list skips the loop and reports "0 record(s) deleted
        // successfully."
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} record(s) deleted successfully.";
        return Ok();
    }

    /// <summary>Download Excel import template for payers.</summary>
    [HttpGet("templates/import")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async Task<IActionResult> DownloadImportTemplate(CancellationToken cancellationToken)
    {
        // The template result is returned as a file download without any status check.
        var result = await _sender.Send(new GetBulkImportTemplateQuery(SettingsImportType.Payers), cancellationToken).ConfigureAwait(false);
        return File(result.Content, result.ContentType, result.FileName);
    }

    /// <summary>Bulk import payers from Excel. Scoped to current org. All rows must be valid; any error aborts the import and nothing is saved.</summary>
    [HttpPost("import")]
    [ProducesResponseType(typeof(BulkImportResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [Consumes("multipart/form-data")]
    public async Task<ActionResult<BulkImportResult>> BulkImport(
        IFormFile file,
        CancellationToken cancellationToken)
    {
        // Null or zero-length uploads are rejected before the organization lookup or any copying.
        if (file == null || file.Length == 0)
            return BadRequest("No file or empty file.");

        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken).ConfigureAwait(false);
        if (orgId is null)
            return ControllerResponseHelpers.ForbidWithDetail("Organization context required.");

        // The upload is buffered into memory so the command gets a seekable stream. The stream is
        // disposed when the action ends, so the handler must finish reading it before Send
        // completes.
        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken).ConfigureAwait(false);
        // Rewinds after the copy; without this, reading would start at the end and see no data.
        ms.Position = 0;

        // When the upload has no file name, "upload.xlsx" is sent to the command instead.
        var result = await _sender.Send(
            new BulkImportSettingsCommand(
                SettingsImportType.Payers,
                orgId.Value,
                ms,
                file.FileName ?? "upload.xlsx"),
            cancellationToken).ConfigureAwait(false);

        // Failure here is read from the import result's Success flag, and row errors are joined
        // with "; " into a single 400 detail message.
        if (!result.Success)
            return ControllerResponseHelpers.BadRequestWithDetail(
                result.Errors.Count > 0
                    ? "Import failed — no records were saved. Please fix the errors below and re-upload: " + string.Join("; ", result.Errors)
                    : "Import failed.");

        // The count in the message comes from the handler's RowsImported value.
        HttpContext.Items["ApiResponse.Message"] = $"{result.RowsImported} payers imported successfully.";
        return Ok(result);
    }

    /// <summary>
    /// Returns null for null input so the command can tell "not supplied" from an empty list.
    /// Otherwise each request entry becomes one item with the same fields in the same order, and an
    /// empty list stays empty.
    /// </summary>
    private static List<PayerAddressItem>? MapAddresses(List<PayerAddressRequest>? addresses)
    {
        if (addresses == null) return null;
        return addresses.Select(a => new PayerAddressItem(
            a.AddressLine1,
            a.AddressLine2,
            a.City,
            a.State,
            a.Zip,
            a.Label)).ToList();
    }

    /// <summary>
    /// Same null-preserving, order-keeping copy as the address mapper, carrying only number and
    /// label.
    /// </summary>
    private static List<PayerPhoneItem>? MapPhoneNumbers(List<PayerPhoneRequest>? phones)
    {
        if (phones == null) return null;
        return phones.Select(p => new PayerPhoneItem(p.PhoneNumber, p.Label)).ToList();
    }

    /// <summary>
    /// Same null-preserving copy for emails, carrying address and label.
    /// </summary>
    private static List<PayerEmailItem>? MapEmails(List<PayerEmailRequest>? emails)
    {
        if (emails == null) return null;
        return emails.Select(e => new PayerEmailItem(e.EmailAddress, e.Label)).ToList();
    }
}
