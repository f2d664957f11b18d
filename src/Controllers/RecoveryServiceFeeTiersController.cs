/*
 * Serves the recovery service fee tier set at api/recovery-service-fee-tiers to authorized
 * callers. GET reads the whole list and PUT replaces it, each as one MediatR request sent through
 * the injected ISender.
 */
using MeldaLix.Application.RecoveryServiceFeeTiers.Commands.ReplaceRecoveryServiceFeeTiers;
using MeldaLix.Application.RecoveryServiceFeeTiers.Queries.GetRecoveryServiceFeeTiers;
using MeldaLix.Api.Infrastructure;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/recovery-service-fee-tiers")]
[Authorize]
public class RecoveryServiceFeeTiersController : ControllerBase
{
    private readonly ISender _sender;

    public RecoveryServiceFeeTiersController(ISender sender)
    {
        _sender = sender;
    }

    [HttpGet]
    [ProducesResponseType(typeof(IReadOnlyList<RecoveryServiceFeeTierDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<IReadOnlyList<RecoveryServiceFeeTierDto>>> Get(
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new GetRecoveryServiceFeeTiersQuery(), cancellationToken);
        return Ok(result);
    }

    [HttpPut]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<IActionResult> Replace([FromBody] ReplaceRecoveryServiceFeeTiersCommand command, CancellationToken cancellationToken)
    {
        // The command is passed on exactly as bound from the body, and the handler's Result
        // decides the response: success gives 204 with no body, an Unauthorized status gives 401,
        // and every other failure gives 400 built from both the validation errors and the plain
        // error messages.
        var result = await _sender.Send(command, cancellationToken);

        if (result.IsSuccess)
            return NoContent();
        if (result.Status == Ardalis.Result.ResultStatus.Unauthorized)
            return Unauthorized();

        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }
}
