/*
 * Lets an authenticated caller read, set up and remove an authenticator-app key by passing each
 * request body to the authenticator service. Each action maps success to 200, NotFound to 404 with
 * a "User not found." detail, and any other failure to 400 with "Invalid request.". The two write
 * actions also store a confirmation message in the request's Items dictionary.
 */
using Ardalis.Result;
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/authenticator")]
[Authorize]
public class AuthenticatorController : ControllerBase
{
    private readonly IAuthenticatorService _service;

    public AuthenticatorController(IAuthenticatorService service)
    {
        _service = service;
    }

    /// <summary>
    /// The user id travels in the request body and goes to the service as is; this action does not
    /// compare it with the signed-in caller.
    /// </summary>
    [HttpPost("auth-token")]
    [ProducesResponseType(typeof(MfaAuthenticatorTokenResponse), 200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> GetCodeAsync([FromBody] ProfileUserIdRequest request, CancellationToken cancellationToken)
    {
        var result = await _service.GetAuthenticatorKeyAsync(request, cancellationToken);
        if (result.IsSuccess)
            return Ok(result.Value);
        return result.Status == ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("User not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    [HttpPost("set-auth-token")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> CreateCodeAsync([FromBody] CreateMfaAuthTokenRequest request, CancellationToken cancellationToken)
    {
        var result = await _service.AddAuthenticatorAsync(request, cancellationToken);
        if (result.IsSuccess)
        {
            // The message goes into per-request storage under the ApiResponse.Message key, not
            // into the response body, which stays empty.
            HttpContext.Items["ApiResponse.Message"] = "Authenticator configured.";
            return Ok();
        }
        return result.Status == ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("User not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    [HttpPost("remove-auth-token")]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> RemoveAuthenticatorAsync([FromBody] ProfileUserIdRequest request, CancellationToken cancellationToken)
    {
        // Follows the same pattern as setup: on success it records a message in Items and returns
        // an empty 200.
        var result = await _service.RemoveAuthenticatorAsync(request, cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Authenticator removed.";
            return Ok();
        }
        return result.Status == ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("User not found.")
            : ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }
}
