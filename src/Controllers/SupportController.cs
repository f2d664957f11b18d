/*
 * Accepts contact-support and feature-request submissions from authenticated users and forwards
 * each one as a MediatR command. Both actions copy the request fields into the command, add the
 * caller's id when it parses as a GUID, and share one mapping from result to response: success
 * gives 200 with a message in HttpContext.Items, Invalid gives 400 with validation errors, and any
 * other failure goes to the internal-server-error helper.
 */
using Ardalis.Result;
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Support.Commands.SubmitContactSupport;
using MeldaLix.Application.Support.Commands.SubmitFeatureRequest;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize]
public class SupportController : ControllerBase
{
    private readonly ISender _sender;
    /// <summary>
    /// Provides the caller's raw id string, which may be empty or not in GUID form.
    /// </summary>
    private readonly IUser _currentUser;

    public SupportController(ISender sender, IUser currentUser)
    {
        _sender = sender;
        _currentUser = currentUser;
    }

    [HttpPost("contact-support")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> SubmitContactSupport(
        [FromBody] ContactSupportRequest request,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(
            new SubmitContactSupportCommand(
                request.Subject,
                request.Category,
                request.Priority,
                request.ContactEmail,
                request.Description,
                request.UserAgent,
                request.Attachments,
                ResolveCurrentUserId()),
            cancellationToken);

        return HandleResult(result, "Your request has been submitted. Our support team will get back to you shortly.");
    }

    [HttpPost("feature-request")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> SubmitFeatureRequest(
        [FromBody] FeatureRequestRequest request,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(
            new SubmitFeatureRequestCommand(
                request.Title,
                request.Priority,
                request.Frequency,
                request.ContactEmail,
                request.Description,
                request.ProblemStatement,
                request.UseCase,
                request.UserAgent,
                request.Attachments,
                ResolveCurrentUserId()),
            cancellationToken);

        return HandleResult(result, "Thanks! Your feature request has been submitted.");
    }

    /// <summary>
    /// Shared by both actions so that success, validation failure and other failures produce the
    /// same response shapes.
    /// </summary>
    private IActionResult HandleResult(Ardalis.Result.Result result, string successMessage)
    {
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = successMessage;
            return Ok();
        }

        // Only Invalid is treated as a client error; NotFound, Error and every other non-success
        // status fall through to the internal-server-error path.
        if (result.Status == ResultStatus.Invalid)
        {
            return BadRequest(result.ValidationErrors);
        }

        // Covers both a null Errors collection and an empty one: in either case the fallback
        // message is used, and with several errors only the first is shown.
        var error = result.Errors?.FirstOrDefault();
        error ??= "We couldn't process your request. Please try again.";

        return ControllerResponseHelpers.InternalServerErrorWithDetail(error);
    }

    /// <summary>
    /// Returns null instead of throwing, so a submission still proceeds without a user: null or ""
    /// gives null, "abc" fails TryParse and gives null, and a valid GUID string comes back parsed.
    /// </summary>
    private Guid? ResolveCurrentUserId()
    {
        if (string.IsNullOrEmpty(_currentUser.Id))
        {
            return null;
        }

        return Guid.TryParse(_currentUser.Id, out var id) ? id : null;
    }
}
