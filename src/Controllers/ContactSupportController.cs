/*
 * Accepts a multipart form post of a support message and binds its text fields and optional
 * attachments into ContactSupportRequest. The action copies them into SubmitContactSupportCommand,
 * sends that through MediatR and returns the handler's result as a 200 response. The request body
 * is capped at 30 × 1024 × 1024 = 31,457,280 bytes, and that cap covers every field and attachment
 * together, not each file. Because of [ApiController], a form that fails binding is answered with
 * 400 before the action runs.
 */
using MeldaLix.Application.Support.Commands.SubmitContactSupport;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Payload for contact support submit requests.
/// </summary>
public record ContactSupportRequest(
    string? Subject,
    string? Category,
    string? Priority,
    string? ContactEmail,
    string? Description,
    string? UserAgent,
    IReadOnlyList<MeldaLix.Application.Support.Common.SupportAttachmentDto>? Attachments);

/// <summary>
/// API controller for submitting internal support contact messages.
/// </summary>
[ApiController]
[Route("api/[controller]")]
[Authorize]
public class ContactSupportController : ControllerBase
{
    /// <summary>
    /// CQRS mediator used to send submission commands.
    /// </summary>
    private readonly IMediator mediator;

    /// <summary>
    /// Contact support controller class constructor.
    /// </summary>
    /// <param name="mediator">CQRS mediator instance.</param>
    public ContactSupportController(IMediator mediator)
    {
        this.mediator = mediator;
    }

    /// <summary>
    /// Records the internal support contact message submission.
    /// </summary>
    /// <param name="request">Contact support request, which includes subject, category, priority, description, and optional attachments.</param>
    /// <param name="cancellationToken">Cancels processing if the request is aborted.</param>
    [HttpPost]
    [Consumes("multipart/form-data")]
    [RequestSizeLimit(30 * 1024 * 1024)]
    [ProducesResponseType(typeof(SubmitContactSupportResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<SubmitContactSupportResult>> Submit(
        [FromForm] ContactSupportRequest request,
        CancellationToken cancellationToken)
    {
        // Five neighbouring string arguments go in by position, so swapping two of them would
        // still compile. UserAgent comes last here, although it comes before Attachments in the
        // request record.
        var command = new SubmitContactSupportCommand(
            request.Subject,
            request.Category,
            request.Priority,
            request.ContactEmail,
            request.Description,
            request.Attachments,
            request.UserAgent);

        var result = await mediator.Send(command, cancellationToken);
        return Ok(result);
    }
}
