/*
 * Exposes the HTTP endpoints for sign-in, token refresh, MFA enrollment and verification,
 * self-registration, account verification and password reset. Most actions pass the request body
 * to the authentication service and turn the returned Ardalis Result into an HTTP response through
 * the private mappers. MapTokenResult handles results that carry a TokenResponse and MapResult
 * handles plain results, and both fall through to one status-to-response switch. EnrollMfaViaEmail
 * and SendMfaEmailOtp check their own input and map statuses themselves. Every action except email
 * MFA enrollment allows anonymous callers, and that one ties the request to the signed-in user.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Infrastructure.Identity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System.Linq;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
public partial class AuthController : BaseApiController
{
    private readonly IAuthenticationService _authService;
    /// <summary>
    /// Identity of the signed-in caller, used only to match the user id in an MFA enrollment
    /// request against the caller's own id.
    /// </summary>
    private readonly MeldaLix.Application.Common.Interfaces.IUser _currentUser;

    public AuthController(
        IAuthenticationService authService,
        MeldaLix.Application.Common.Interfaces.IUser currentUser,
        IMediator mediator,
        IOptions<JwtOptions> jwt)
        : base(mediator)
    {
        _authService = authService;
        _currentUser = currentUser;
        _jwt = jwt.Value;
    }

    /// <summary>
    /// Logs in and returns a token response.
    /// </summary>
    [HttpPost("authenticate")]
    [AllowAnonymous]
    [ProducesResponseType(typeof(TokenResponse), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    public async Task<IActionResult> Authenticate([FromBody] LoginRequest request, CancellationToken cancellationToken)
    {
        var result = await _authService.AuthenticateAsync(request, cancellationToken);
        return MapTokenResult(result);
    }

    /// <summary>
    /// Enrolls email MFA for the given user.
    /// </summary>
    [HttpPost("mfa/enroll-email")]
    [Authorize]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> EnrollMfaViaEmail([FromBody] SendMfaEmailOtpRequest request, CancellationToken cancellationToken)
    {
        // A missing body or a blank UserId is rejected with 400 before any identity check runs.
        if (request == null || string.IsNullOrWhiteSpace(request.UserId))
            return BadRequest(new { detail = "UserId is required." });
        // The id must parse as a Guid, and its lowercase, hyphenated "D" form must exactly equal
        // the caller's Id string. An id that does not parse, or that belongs to another user, gets
        // 403, so callers can enroll only themselves. An id sent in uppercase still parses, and
        // its lowercase re-formatted text is what gets compared.
        if (!Guid.TryParse(request.UserId, out var userId) || userId.ToString() != _currentUser.Id)
            return Forbid();

        var result = await _authService.EnrollMfaViaEmailAsync(request.UserId, cancellationToken);
        if (result.IsSuccess)
            return Ok();

        // NotFound becomes 404 with a detail and Conflict becomes a bare 409. Every other failure
        // status becomes a bare 400.
        return result.Status == ResultStatus.NotFound
            ? ControllerResponseHelpers.NotFoundWithDetail("User not found.")
            : result.Status == ResultStatus.Conflict ? Conflict() : BadRequest();
    }

    /// <summary>
    /// Sends an email verification code for MFA login.
    /// </summary>
    [HttpPost("mfa/send-email-otp")]
    [AllowAnonymous]
    [ProducesResponseType(200)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> SendMfaEmailOtp([FromBody] SendMfaEmailOtpRequest request, CancellationToken cancellationToken)
    {
        if (request == null || string.IsNullOrWhiteSpace(request.UserId))
            return BadRequest(new { detail = "UserId is required." });

        // This action allows anonymous requests, so unlike enrollment the user id is not compared
        // with a signed-in caller.
        var result = await _authService.SendMfaEmailOtpAsync(request.UserId, cancellationToken);
        if (!result.IsSuccess)
        {
            if (result.Status == ResultStatus.NotFound)
                return ControllerResponseHelpers.NotFoundWithDetail("User not found or MFA not enabled.");
            // Only the first validation error's message is returned, under a message property. An
            // Invalid result with no validation errors falls through to the generic failure
            // message.
            if (result.Status == ResultStatus.Invalid && result.ValidationErrors.Any())
                return BadRequest(new { message = result.ValidationErrors.First().ErrorMessage });
            return BadRequest(new { message = "Failed to send verification code." });
        }
        return Ok(new { message = "Verification code sent to your email." });
    }

    /// <summary>
    /// Verifies MFA code and returns a token response.
    /// </summary>
    [HttpPost("mfa/verify")]
    [AllowAnonymous]
    [ProducesResponseType(typeof(TokenResponse), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> VerifyMfa([FromBody] MfaVerifyRequest request, CancellationToken cancellationToken)
    {
        // On success the TokenResponse is returned as the body, and failures go through the shared
        // status switch, the same as authenticate, passkey verification and refresh.
        var result = await _authService.VerifyMfaAsync(request, cancellationToken);
        return MapTokenResult(result);
    }

    /// <summary>
    /// Verifies an MFA reset passkey.
    /// </summary>
    [HttpPost("mfa/verify-reset-passkey")]
    [AllowAnonymous]
    [ProducesResponseType(typeof(TokenResponse), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> VerifyMfaResetPasskey([FromBody] MfaPasskeyVerifyRequest request, CancellationToken cancellationToken)
    {
        var result = await _authService.VerifyMfaResetPasskeyAsync(request, cancellationToken);
        return MapTokenResult(result);
    }

    /// <summary>
    /// Refreshes access token using refresh token.
    /// </summary>
    [HttpPost("refresh-token")]
    [AllowAnonymous]
    [ProducesResponseType(typeof(TokenResponse), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(401)]
    public async Task<IActionResult> RefreshToken([FromBody] RefreshTokenRequest request, CancellationToken cancellationToken)
    {
        var result = await _authService.RefreshTokenAsync(request, cancellationToken);
        return MapTokenResult(result);
    }

    /// <summary>
    /// Registers a new user (self-registration).
    /// </summary>
    [HttpPost("register")]
    [AllowAnonymous]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> Register([FromBody] RegisterRequest request, CancellationToken cancellationToken)
    {
        // Plain results carry no value, so success is an empty 200.
        var result = await _authService.RegisterAsync(request, cancellationToken);
        return MapResult(result);
    }

    /// <summary>
    /// Resends the account verification email.
    /// </summary>
    [HttpPost("resend-account-verification-email")]
    [AllowAnonymous]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(409)]
    public async Task<IActionResult> ResendAccountVerificationEmail([FromBody] ResendAccountVerificationEmailRequest request, CancellationToken cancellationToken)
    {
        var result = await _authService.ResendAccountVerificationEmailAsync(request, cancellationToken);
        return MapResult(result);
    }

    /// <summary>
    /// Verifies account from token.
    /// </summary>
    [HttpPost("verify-account")]
    [AllowAnonymous]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> VerifyAccount([FromBody] AccountVerificationRequest request, CancellationToken cancellationToken)
    {
        var result = await _authService.VerifyAccountAsync(request, cancellationToken);
        return MapResult(result);
    }

    /// <summary>
    /// Sends a password reset email.
    /// </summary>
    [HttpPost("forgot-password")]
    [AllowAnonymous]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> ForgotPassword([FromBody] ForgotPasswordRequest request, CancellationToken cancellationToken)
    {
        var result = await _authService.SendResetPasswordEmailAsync(request, cancellationToken);
        return MapResult(result);
    }

    /// <summary>
    /// Resets password using token and new password.
    /// </summary>
    [HttpPost("reset-password")]
    [AllowAnonymous]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> ResetPassword([FromBody] ResetPasswordRequest request, CancellationToken cancellationToken)
    {
        var result = await _authService.ResetPasswordAsync(request, cancellationToken);
        return MapResult(result);
    }

    /// <summary>
    /// Unwraps the token on success; otherwise only the status and the two error collections are
    /// passed on to the common switch.
    /// </summary>
    private static IActionResult MapTokenResult(Result<TokenResponse> result)
    {
        if (result.IsSuccess)
            return new OkObjectResult(result.Value);
        return MapResult(result.Status, result.ValidationErrors, result.Errors);
    }

    private static IActionResult MapResult(Result result)
    {
        if (result.IsSuccess)
            return new OkResult();
        return MapResult(result.Status, result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// Single mapping point for every failure status in this controller except the two MFA email
    /// actions, which map by hand. Invalid prefers the validation errors and Conflict prefers the
    /// plain error strings, and each falls back to the other collection when its own is empty.
    /// NotFound, Unauthorized and Forbidden drop the service's errors and return fixed details. Any
    /// other status gives 400 with the error strings, or "An error occurred." when there are none;
    /// for example, a Conflict with errors ["x"] becomes 409 with that one-element array.
    /// </summary>
    private static IActionResult MapResult(
        ResultStatus status,
        IEnumerable<ValidationError> validationErrors,
        IEnumerable<string> errors)
    {
        return status switch
        {
            ResultStatus.Invalid => new BadRequestObjectResult(validationErrors.Any() ? (object)validationErrors : errors),
            ResultStatus.NotFound => ControllerResponseHelpers.NotFoundWithDetail("The requested resource was not found."),
            ResultStatus.Unauthorized => ControllerResponseHelpers.UnauthorizedWithDetail("Authentication failed."),
            ResultStatus.Forbidden => ControllerResponseHelpers.ForbidWithDetail("Access denied."),
            ResultStatus.Conflict => new ObjectResult(errors.Any() ? (object)errors : validationErrors) { StatusCode = StatusCodes.Status409Conflict },
            _ => new BadRequestObjectResult(errors.Any() ? (object)errors : "An error occurred.")
        };
    }
}
