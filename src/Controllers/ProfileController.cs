/*
 * Serves the signed-in user's profile, profile picture and per-table column preferences. Profile
 * actions parse the current user id as a GUID, call IProfileService and map the Ardalis Result
 * status to an HTTP response. Picture upload checks extension and size, stores the file through
 * IFileStorageService in a per-user folder, then saves the returned key through the same profile
 * update call. Column preferences are read and saved through MediatR.
 */
using System.Text.Json;
using Ardalis.Result;
using MeldaLix.Application.ColumnPreferences.Commands.SaveColumnPreferences;
using MeldaLix.Application.ColumnPreferences.Models;
using MeldaLix.Application.ColumnPreferences.Queries.GetColumnPreferences;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MeldaLix.Api.Infrastructure;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// User profile: view/update own profile, upload profile picture.
/// </summary>
[ApiController]
[Route("api/profile")]
[Authorize]
public class ProfileController : ControllerBase
{
    private readonly IProfileService _profileService;
    private readonly IFileStorageService _fileStorage;
    private readonly IUser _currentUser;
    private readonly ISender _sender;

    /// <summary>
    /// Extensions are lowercased before this lookup, so a file named photo.PNG is accepted.
    /// </summary>
    private static readonly string[] AllowedProfilePictureExtensions = { ".png", ".jpg", ".jpeg", ".webp" };
    /// <summary>
    /// This limit is 2,097,152 bytes; because the check uses &gt;, a file of exactly that size
    /// passes.
    /// </summary>
    private const int MaxProfilePictureSizeBytes = 2 * 1024 * 1024; // 2 MB

    public ProfileController(
        IProfileService profileService,
        IFileStorageService fileStorage,
        IUser currentUser,
        ISender sender)
    {
        _profileService = profileService;
        _fileStorage = fileStorage;
        _currentUser = currentUser;
        _sender = sender;
    }

    /// <summary>
    /// Get the current user's profile.
    /// </summary>
    [HttpGet("me")]
    [ProducesResponseType(typeof(UserProfileResponse), 200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> GetMyProfile(CancellationToken cancellationToken)
    {
        // A missing id or one that is not a GUID yields 401, even though [Authorize] already
        // admitted the request.
        if (string.IsNullOrEmpty(_currentUser.Id) || !Guid.TryParse(_currentUser.Id, out var userId))
            return ControllerResponseHelpers.UnauthorizedWithDetail("User not authenticated.");

        var result = await _profileService.GetProfileAsync(userId, cancellationToken);
        if (result.IsSuccess)
            return Ok(result.Value);
        // Every non-success status other than NotFound becomes the same generic 400.
        return result.Status == ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("User profile not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    /// <summary>
    /// Update the current user's profile (name, email, photo, optional password change).
    /// </summary>
    [HttpPut("me")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> UpdateMyProfile([FromBody] UpdateMyProfileRequest request, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(_currentUser.Id) || !Guid.TryParse(_currentUser.Id, out var userId))
            return ControllerResponseHelpers.UnauthorizedWithDetail("User not authenticated.");

        var result = await _profileService.UpdateProfileAsync(userId, request.UserName, request.Email, request.ProfilePictureUrl, request.NewPassword, request.Phone, cancellationToken);
        if (result.IsSuccess)
            return Ok();
        // Statuses are checked in order: NotFound, Conflict, Invalid. Conflict and Invalid use the
        // service's first error message, or a fixed fallback when it gives none.
        if (result.Status == ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("User profile not found.");
        if (result.Status == ResultStatus.Conflict)
            return ControllerResponseHelpers.ConflictWithDetail(result.Errors.FirstOrDefault() ?? "Conflict.");
        if (result.Status == ResultStatus.Invalid)
            return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.FirstOrDefault() ?? "Invalid request.");
        return ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    /// <summary>
    /// Upload a new profile picture. Accepts PNG, JPG, JPEG, WebP. Max 2 MB. Updates the current user's profile picture URL.
    /// </summary>
    [HttpPost("upload-picture")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    public async Task<IActionResult> UploadProfilePicture([FromForm] IFormFile Picture, CancellationToken cancellationToken)
    {
        if (string.IsNullOrEmpty(_currentUser.Id) || !Guid.TryParse(_currentUser.Id, out var userId))
            return ControllerResponseHelpers.UnauthorizedWithDetail("User not authenticated.");

        // These plain BadRequest calls return a bare string body, unlike the
        // ControllerResponseHelpers results used elsewhere.
        if (Picture == null || Picture.Length == 0)
            return BadRequest("No file provided.");

        // Path.GetExtension returns an empty string for a name without an extension, which the
        // next check rejects.
        var ext = Path.GetExtension(Picture.FileName).ToLowerInvariant();
        if (string.IsNullOrEmpty(ext) || !AllowedProfilePictureExtensions.Contains(ext))
            return BadRequest("Profile picture must be PNG, JPG, JPEG, or WebP.");

        // Size is checked only after the extension passes, so a large .gif reports the type error.
        if (Picture.Length > MaxProfilePictureSizeBytes)
            return BadRequest("Profile picture must be 2 MB or less.");

        // The client's content type is used when present; otherwise .webp maps to image/webp and
        // every other allowed extension to image/jpeg, so photo.png with no content type is stored
        // as image/jpeg.
        var contentType = Picture.ContentType ?? (ext == ".webp" ? "image/webp" : "image/jpeg");
        var folder = $"Users/{userId}";

        // The profile is updated only after storage reports success, and the stored key becomes
        // the picture value.
        var uploadResult = await _fileStorage.UploadAsync(Picture.OpenReadStream(), Picture.FileName, contentType, folder, cancellationToken);
        if (!uploadResult.Success)
            return BadRequest(uploadResult.Message ?? "Upload failed.");

        // Only the picture argument is given; the other fields are passed as null.
        var updateResult = await _profileService.UpdateProfileAsync(userId, null, null, uploadResult.Key, null, null, cancellationToken);
        if (!updateResult.IsSuccess)
            return ControllerResponseHelpers.BadRequestWithDetail("Failed to save profile.");

        return Ok(new { Key = uploadResult.Key });
    }

    /// <summary>
    /// Get display preferences (column visibility and order) for the current user for the given table.
    /// </summary>
    [HttpGet("column-preferences")]
    [ProducesResponseType(typeof(ColumnPreferencesResponse), 200)]
    [ProducesResponseType(401)]
    public async Task<IActionResult> GetColumnPreferences([FromQuery] string? tableKey, CancellationToken cancellationToken)
    {
        // Whitespace-only keys are rejected as well as missing ones.
        if (string.IsNullOrWhiteSpace(tableKey))
            return ControllerResponseHelpers.BadRequestWithDetail("tableKey is required.");

        var result = await _sender.Send(new GetColumnPreferencesQuery(tableKey), cancellationToken);
        return Ok(result);
    }

    /// <summary>
    /// Save display preferences (column visibility and order) for the current user for the given table. Preferences are retained across sessions.
    /// </summary>
    [HttpPut("column-preferences")]
    [ProducesResponseType(typeof(ColumnPreferencesResponse), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    public async Task<IActionResult> SaveColumnPreferences([FromBody] SaveColumnPreferencesRequest request, CancellationToken cancellationToken)
    {
        // A null Columns list becomes an empty list; TableKey is passed unchecked.
        var command = new SaveColumnPreferencesCommand(
            request.TableKey,
            (request.Columns ?? new List<MeldaLix.Application.ColumnPreferences.Models.ColumnPreferenceDto>()));

        var result = await _sender.Send(command, cancellationToken);
        // The success message is set only after the send has returned without throwing.
        HttpContext.Items["ApiResponse.Message"] = "Display preferences saved successfully.";
        return Ok(result);
    }
}
