/*
 * Exposes organization endpoints under api/organizations for signed-in callers, turning each HTTP
 * request into a MediatR query or command sent through ISender. Endpoints that act on the caller's
 * own organization first read the user id from IUser and require it to parse as a Guid, answering
 * 401 otherwise. Handler results are mapped to 200, to 404 for NotFound, or to a generic 400. Two
 * multipart routes share one private method that checks and stores an optional logo file through
 * IFileStorageService, then sends the same update command the JSON route uses. Successful updates
 * and creates leave a message in HttpContext.Items under ApiResponse.Message.
 */
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Organizations.Commands.CreateOrganization;
using MeldaLix.Application.Organizations.Commands.UpdateCurrentOrganization;
using MeldaLix.Application.Organizations.Queries.GetCurrentOrganization;
using MeldaLix.Application.Organizations.Queries.GetOrganizations;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class OrganizationsController : ControllerBase
{
    /// <summary>
    /// 5 * 1024 * 1024 is 5,242,880 bytes. The size check uses a strict greater-than, so a file of
    /// exactly 5,242,880 bytes is accepted.
    /// </summary>
    private const long MaxLogoSizeBytes = 5 * 1024 * 1024; // 5 MB
    /// <summary>
    /// Matched against the lowercased extension, so ".PNG" and ".Jpeg" pass. Both ".jpg" and
    /// ".jpeg" are listed because they are separate strings; a ".gif" or ".webp" file is rejected.
    /// </summary>
    private static readonly string[] AllowedLogoExtensions = [".png", ".jpg", ".jpeg", ".pdf"];
    /// <summary>
    /// Dispatches every query and command, so no organization logic lives in this controller.
    /// </summary>
    private readonly ISender _sender;
    /// <summary>
    /// Source of the caller's id; its string value must parse as a Guid before any
    /// current-organization endpoint proceeds.
    /// </summary>
    private readonly IUser _currentUser;
    /// <summary>
    /// Used only by the logo path, which stores an uploaded file before the update command is sent.
    /// </summary>
    private readonly IFileStorageService _fileStorage;

    public OrganizationsController(ISender sender, IUser currentUser, IFileStorageService fileStorage)
    {
        _sender = sender;
        _currentUser = currentUser;
        _fileStorage = fileStorage;
    }

    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<OrganizationDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<PaginatedList<OrganizationDto>>> GetOrganizations(
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // Missing query values default to page 1 with 10 items. Supplied values, including zero or
        // negative ones, are forwarded without any check here.
        var result = await _sender.Send(new GetOrganizationsQuery(
            pageNumber ?? 1,
            pageSize ?? 10), cancellationToken);
        return Ok(result);
    }

    [HttpGet("current")]
    [ProducesResponseType(typeof(OrganizationProfileDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<OrganizationProfileDto>> GetCurrent(CancellationToken cancellationToken)
    {
        // The attribute-level authorization alone does not guarantee a Guid id, so an empty id and
        // an id such as "abc" both end in the same 401 response.
        if (string.IsNullOrEmpty(_currentUser.Id) || !Guid.TryParse(_currentUser.Id, out var userId))
            return ControllerResponseHelpers.UnauthorizedWithDetail("User not authenticated.");
        var result = await _sender.Send(new GetCurrentOrganizationQuery(userId), cancellationToken);
        // Any non-success status other than NotFound, for example Invalid or Error, collapses into
        // one 400 with a fixed detail, so handler error text is not returned to the caller.
        if (result.IsSuccess) return Ok(result.Value);
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Current organization not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    [HttpPut("current")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UpdateCurrent([FromBody] UpdateCurrentOrganizationRequest body, CancellationToken cancellationToken)
    {
        // The identity check runs before the body check, so a request with no id and no body gets
        // 401 rather than 400.
        if (string.IsNullOrEmpty(_currentUser.Id) || !Guid.TryParse(_currentUser.Id, out var userId))
            return ControllerResponseHelpers.UnauthorizedWithDetail("User not authenticated.");
        if (body == null) return BadRequest("Request body required.");
        // The body's fields are forwarded unchanged, including the logo value, which is not
        // checked for type or size on this route.
        var result = await _sender.Send(new UpdateCurrentOrganizationCommand(
            userId,
            body.Name,
            body.PrimaryAdministratorUserId,
            body.DefaultTimeZone,
            body.SystemDateFormat,
            body.SystemTimeFormat,
            body.LogoUrl,
            body.Industry,
            body.NumberOfEmployees,
            body.PhoneNumber,
            body.PrimaryAddress,
            body.City,
            body.State,
            body.ZipCode,
            body.Country,
            body.CompanyOverviewWebsite,
            body.AdminFirstName,
            body.AdminLastName,
            body.AdminJobTitle,
            body.AdminPhone,
            body.AdminEmail), cancellationToken);
        if (result.IsSuccess)
        {
            // A blank or whitespace-only name gives the generic message; otherwise the name is
            // embedded, e.g. "Organization with name 'Acme' updated successfully."
            HttpContext.Items["ApiResponse.Message"] = string.IsNullOrWhiteSpace(body.Name)
                ? "Organization updated successfully."
                : $"Organization with name '{body.Name}' updated successfully.";
            return Ok();
        }
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Current organization not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    /// <summary>
    /// Update current organization with form fields. Logo can be sent as a file (Logo) or as a URL/base64 string (LogoUrl).
    /// </summary>
    [HttpPut("current/form")]
    [HttpPost("current/form")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public Task<IActionResult> UpdateCurrentWithForm(
        [FromForm] string? Name,
        [FromForm] string? PrimaryAdministratorUserId,
        [FromForm] string? DefaultTimeZone,
        [FromForm] string? SystemDateFormat,
        [FromForm] string? SystemTimeFormat,
        [FromForm] string? LogoUrl,
        [FromForm] IFormFile? Logo,
        [FromForm] string? Industry,
        [FromForm] string? NumberOfEmployees,
        [FromForm] string? PhoneNumber,
        [FromForm] string? PrimaryAddress,
        [FromForm] string? City,
        [FromForm] string? State,
        [FromForm] string? ZipCode,
        [FromForm] string? Country,
        [FromForm] string? CompanyOverviewWebsite,
        [FromForm] string? AdminFirstName,
        [FromForm] string? AdminLastName,
        [FromForm] string? AdminJobTitle,
        [FromForm] string? AdminPhone,
        [FromForm] string? AdminEmail,
        CancellationToken cancellationToken)
        => UpdateCurrentWithLogoInternal(
            Name, PrimaryAdministratorUserId, DefaultTimeZone, SystemDateFormat, SystemTimeFormat, LogoUrl, Logo,
            Industry, NumberOfEmployees, PhoneNumber, PrimaryAddress, City, State, ZipCode, Country, CompanyOverviewWebsite,
            AdminFirstName, AdminLastName, AdminJobTitle, AdminPhone, AdminEmail,
            cancellationToken);

    /// <summary>
    /// Update current organization with logo upload. Send as multipart/form-data:
    /// - Upload logo file using Logo parameter
    /// - Or provide LogoUrl as base64 string or URL
    /// All other profile fields are optional and can be left null.
    /// </summary>
    [HttpPost("upload-logo")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public Task<IActionResult> UpdateCurrentWithLogo(
        [FromForm] string? Name,
        [FromForm] string? PrimaryAdministratorUserId,
        [FromForm] string? DefaultTimeZone,
        [FromForm] string? SystemDateFormat,
        [FromForm] string? SystemTimeFormat,
        [FromForm] string? LogoUrl,
        [FromForm] IFormFile? Logo,
        [FromForm] string? Industry,
        [FromForm] string? NumberOfEmployees,
        [FromForm] string? PhoneNumber,
        [FromForm] string? PrimaryAddress,
        [FromForm] string? City,
        [FromForm] string? State,
        [FromForm] string? ZipCode,
        [FromForm] string? Country,
        [FromForm] string? CompanyOverviewWebsite,
        [FromForm] string? AdminFirstName,
        [FromForm] string? AdminLastName,
        [FromForm] string? AdminJobTitle,
        [FromForm] string? AdminPhone,
        [FromForm] string? AdminEmail,
        CancellationToken cancellationToken)
        => UpdateCurrentWithLogoInternal(
            Name, PrimaryAdministratorUserId, DefaultTimeZone, SystemDateFormat, SystemTimeFormat, LogoUrl, Logo,
            Industry, NumberOfEmployees, PhoneNumber, PrimaryAddress, City, State, ZipCode, Country, CompanyOverviewWebsite,
            AdminFirstName, AdminLastName, AdminJobTitle, AdminPhone, AdminEmail,
            cancellationToken);

    /// <summary>
    /// Shared body of both multipart routes. The steps run in order: identity check, optional logo
    /// validation and upload, parsing of the administrator id, and finally the update command. An
    /// early return at any step skips everything after it.
    /// </summary>
    private async Task<IActionResult> UpdateCurrentWithLogoInternal(
        string? Name,
        string? PrimaryAdministratorUserId,
        string? DefaultTimeZone,
        string? SystemDateFormat,
        string? SystemTimeFormat,
        string? LogoUrl,
        IFormFile? Logo,
        string? Industry,
        string? NumberOfEmployees,
        string? PhoneNumber,
        string? PrimaryAddress,
        string? City,
        string? State,
        string? ZipCode,
        string? Country,
        string? CompanyOverviewWebsite,
        string? AdminFirstName,
        string? AdminLastName,
        string? AdminJobTitle,
        string? AdminPhone,
        string? AdminEmail,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(_currentUser.Id) || !Guid.TryParse(_currentUser.Id, out var userId))
            return ControllerResponseHelpers.UnauthorizedWithDetail("User not authenticated.");

        // The LogoUrl text is forwarded as given unless a file is also sent; in that case the
        // stored file's key replaces it.
        string? logoUrl = LogoUrl;
        if (Logo != null)
        {
            // Path.GetExtension takes only the last suffix, so "logo.final.PNG" becomes ".png" and
            // passes. A name with no dot gives an empty string, which is rejected.
            var extension = Path.GetExtension(Logo.FileName).ToLowerInvariant();
            if (string.IsNullOrEmpty(extension) || !AllowedLogoExtensions.Contains(extension))
                return BadRequest("Logo must be PNG, JPG, or PDF.");
            // The size is checked only after the extension, so an oversized ".gif" reports the
            // type error, not the size error.
            if (Logo.Length > MaxLogoSizeBytes)
                return BadRequest("Logo must be 5 MB or less.");
            // The client-sent content type is used when present. The fallback chooses by
            // extension, so a ".jpg" file with no content type is stored as image/png.
            var contentType = Logo.ContentType ?? (extension == ".pdf" ? "application/pdf" : "image/png");
            // The file is stored under the "Organizations" prefix before the update command runs,
            // using the client's file name.
            var uploadResult = await _fileStorage.UploadAsync(
                Logo.OpenReadStream(),
                Logo.FileName,
                contentType,
                "Organizations",
                cancellationToken);
            // A storage failure stops the update with 400, passing the service message through or
            // "Logo upload failed." when it is null.
            if (!uploadResult.Success)
                return BadRequest(uploadResult.Message ?? "Logo upload failed.");
            // The storage key, not a full URL, becomes the logo value the command receives.
            logoUrl = uploadResult.Key;
        }

        Guid? primaryAdminUserId = null;
        // A blank or non-Guid administrator id is silently turned into null instead of causing a
        // 400, so "not-a-guid" is sent as if the field were left empty.
        if (!string.IsNullOrWhiteSpace(PrimaryAdministratorUserId) && Guid.TryParse(PrimaryAdministratorUserId, out var adminId))
            primaryAdminUserId = adminId;

        var result = await _sender.Send(new UpdateCurrentOrganizationCommand(
            userId,
            Name,
            primaryAdminUserId,
            DefaultTimeZone,
            SystemDateFormat,
            SystemTimeFormat,
            logoUrl,
            Industry,
            NumberOfEmployees,
            PhoneNumber,
            PrimaryAddress,
            City,
            State,
            ZipCode,
            Country,
            CompanyOverviewWebsite,
            AdminFirstName,
            AdminLastName,
            AdminJobTitle,
            AdminPhone,
            AdminEmail), cancellationToken);

        // The same success message and status mapping as the JSON update, keyed on the form's
        // Name.
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = string.IsNullOrWhiteSpace(Name)
                ? "Organization updated successfully."
                : $"Organization with name '{Name}' updated successfully.";
            return Ok();
        }
        return result.Status == Ardalis.Result.ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("Current organization not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    /// <summary>
    /// No identity check is done here; the whole command comes from the JSON body as bound by MVC.
    /// </summary>
    [HttpPost]
    [ProducesResponseType(StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<ActionResult<Guid>> CreateOrganization([FromBody] CreateOrganizationCommand command, CancellationToken cancellationToken)
    {
        // The handler returns the new organization's Guid, which is used both as the route value
        // and as the response body.
        var id = await _sender.Send(command, cancellationToken);
        HttpContext.Items["ApiResponse.Message"] = $"Organization with name '{command.Name}' created successfully.";
        // The Location header is built from the list action's route with id added as an extra
        // route value; the response body is the bare Guid.
        return CreatedAtAction(nameof(GetOrganizations), new { id }, id);
    }
}
