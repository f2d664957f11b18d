/*
 * Handles feature request submissions at the fixed route api/feature-requests the same way support
 * messages are handled. A multipart form binds into FeatureRequestRequest, is copied into
 * SubmitFeatureRequestCommand and sent through MediatR, and the result comes back as a 200
 * response. The 30 MiB body cap applies to all fields and attachments together.
 */
using System.Security.Claims;
using MeldaLix.Application.Support.Commands.SubmitFeatureRequest;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Every member is nullable, so a form that leaves out any field still binds, with null in its
/// place.
/// </summary>
public record FeatureRequestRequest(
    string? Title,
    string? Priority,
    string? Frequency,
    string? ContactEmail,
    string? Description,
    string? ProblemStatement,
    string? UseCase,
    string? UserAgent,
    IReadOnlyList<MeldaLix.Application.Support.Common.SupportAttachmentDto>? Attachments);

[ApiController]
[Route("api/feature-requests")]
[Authorize]
public class FeatureRequestController(IMediator mediator) : ControllerBase
{
    [HttpPost]
    [Consumes("multipart/form-data")]
    [RequestSizeLimit(30 * 1024 * 1024)]
    [ProducesResponseType(typeof(SubmitFeatureRequestResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    public async Task<ActionResult<SubmitFeatureRequestResult>> Submit(
        [FromForm] FeatureRequestRequest request,
        CancellationToken ct)
    {
        // Seven string arguments go in by position, so swapping two of them compiles without
        // warning. UserAgent follows Attachments here, unlike in the request record.
        var command = new SubmitFeatureRequestCommand(
            request.Title,
            request.Priority,
            request.Frequency,
            request.ContactEmail,
            request.Description,
            request.ProblemStatement,
            request.UseCase,
            request.Attachments,
            request.UserAgent);

        var result = await mediator.Send(command, ct);
        return Ok(result);
    }
}
