using System.Security.Claims;
using Ardalis.Result;
using MediatR;
using MeldaLix.Api.Common;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Base of the controllers that take the mediator in their constructor and shape Ardalis results
/// into responses through <see cref="Error"/> and <see cref="FromResult"/>.
/// </summary>
[ApiController]
public abstract class BaseApiController : ApiControllerBase
{
    protected readonly IMediator _mediator;

    protected BaseApiController(IMediator mediator)
    {
        _mediator = mediator;
    }

    /// <summary>The caller's numeric user id from the access token, 0 when it holds none.</summary>
    protected int GetUserId() =>
        int.TryParse(User.FindFirstValue(ClaimTypes.NameIdentifier), out var id) ? id : 0;

    protected IActionResult Error(IEnumerable<string> errors) => BadRequest(new { errors });

    protected IActionResult FromResult(Ardalis.Result.IResult result)
    {
        var errors = result.Errors.Concat(result.ValidationErrors.Select(e => e.ErrorMessage)).ToList();
        return result.Status switch
        {
            ResultStatus.Ok => result.ValueType == typeof(Result) ? Ok() : Ok(result.GetValue()),
            ResultStatus.Created => StatusCode(StatusCodes.Status201Created, result.GetValue()),
            ResultStatus.NoContent => NoContent(),
            ResultStatus.NotFound => NotFound(new { errors }),
            ResultStatus.Unauthorized => Unauthorized(new { errors }),
            ResultStatus.Forbidden => StatusCode(StatusCodes.Status403Forbidden, new { errors }),
            ResultStatus.Conflict => Conflict(new { errors }),
            _ => BadRequest(new { errors })
        };
    }
}
