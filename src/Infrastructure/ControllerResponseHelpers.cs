/*
 * Factory methods that turn a status and detail text into ProblemDetails bodies inside MVC
 * results, plus a mapper from Ardalis.Result validation or error lists to a 400 response. Each
 * fixed-status helper sets the same code on both the result and ProblemDetails.Status, so
 * ApiResponseEnvelopeFilter leaves them unwrapped, both by status range and by body type.
 * BadRequestFromResult chooses between field-level errors, joined messages and a generic message,
 * in that order.
 */
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Infrastructure;

/// <summary>
/// Builds ProblemDetails-based results for controllers.
/// Accept any enumerable so callers can pass validationProblem.Errors (IEnumerable&lt;ValidationError&gt; in current Ardalis.Result) or a list.
/// </summary>
public static class ControllerResponseHelpers
{
    /// <summary>
    /// The Type values point each problem kind at the HTTP semantics section for its status code.
    /// </summary>
    private const string Rfc9110NotFound = "https://tools.ietf.org/html/rfc9110#section-15.5.5";
    private const string Rfc9110BadRequest = "https://tools.ietf.org/html/rfc9110#section-15.5.1";
    private const string Rfc9110Unauthorized = "https://tools.ietf.org/html/rfc9110#section-15.5.2";
    private const string Rfc9110Forbidden = "https://tools.ietf.org/html/rfc9110#section-15.5.4";
    private const string Rfc9110InternalServerError = "https://tools.ietf.org/html/rfc9110#section-15.6.1";
    private const string Rfc9110Conflict = "https://tools.ietf.org/html/rfc9110#section-15.5.10";

    public static NotFoundObjectResult NotFoundWithDetail(string detail)
    {
        return new NotFoundObjectResult(new ProblemDetails
        {
            Type = Rfc9110NotFound,
            Title = "Not Found",
            Status = StatusCodes.Status404NotFound,
            Detail = detail
        });
    }

    public static BadRequestObjectResult BadRequestWithDetail(string detail)
    {
        return new BadRequestObjectResult(new ProblemDetails
        {
            Type = Rfc9110BadRequest,
            Title = "Bad Request",
            Status = StatusCodes.Status400BadRequest,
            Detail = detail
        });
    }

    public static ObjectResult UnauthorizedWithDetail(string detail)
    {
        var problemDetails = new ProblemDetails
        {
            Type = Rfc9110Unauthorized,
            Title = "Unauthorized",
            Status = StatusCodes.Status401Unauthorized,
            Detail = detail
        };
        // Unlike NotFoundObjectResult and BadRequestObjectResult, a plain ObjectResult has no
        // preset code, so StatusCode is set here alongside ProblemDetails.Status.
        return new ObjectResult(problemDetails)
        {
            StatusCode = StatusCodes.Status401Unauthorized
        };
    }

    public static ObjectResult ForbidWithDetail(string detail)
    {
        var problemDetails = new ProblemDetails
        {
            Type = Rfc9110Forbidden,
            Title = "Forbidden",
            Status = StatusCodes.Status403Forbidden,
            Detail = detail
        };
        return new ObjectResult(problemDetails)
        {
            StatusCode = StatusCodes.Status403Forbidden
        };
    }

    public static ObjectResult InternalServerErrorWithDetail(string detail)
    {
        var problemDetails = new ProblemDetails
        {
            Type = Rfc9110InternalServerError,
            Title = "Internal Server Error",
            Status = StatusCodes.Status500InternalServerError,
            Detail = detail
        };
        return new ObjectResult(problemDetails)
        {
            StatusCode = StatusCodes.Status500InternalServerError
        };
    }

    public static ObjectResult ConflictWithDetail(string detail)
    {
        var problemDetails = new ProblemDetails
        {
            Type = Rfc9110Conflict,
            Title = "Conflict",
            Status = StatusCodes.Status409Conflict,
            Detail = detail
        };
        return new ObjectResult(problemDetails)
        {
            StatusCode = StatusCodes.Status409Conflict
        };
    }

    /// <summary>
    /// For Ardalis.Result Invalid/Error outcomes. Use validationErrors = result.ValidationProblems()
    /// (or .ValidationErrors). Use errors = result.Errors when there are no field-level errors.
    /// </summary>
    /// <param name="validationErrors">Pass a field-level collection, or <c>null</c> when not used (treated as empty).</param>
    /// <param name="errors">Pass result.Errors, or <c>null</c> when not used (treated as empty).</param>
    public static ActionResult BadRequestFromResult(
        IEnumerable<Ardalis.Result.ValidationError>? validationErrors,
        IEnumerable<string>? errors)
    {
        // Arg order is (ValidationErrors, Errors) e.g. ControllerResponseHelpers.BadRequestFromResult(result.ValidationProblems(), result.Errors) for Result<T>.
        var validationList = validationErrors?.ToList() ?? new List<Ardalis.Result.ValidationError>();
        // Null inputs become empty lists, so the checks below only compare counts; ToList also
        // enumerates each input once.
        var errorList = errors?.ToList() ?? new List<string>();

        // Field-level errors win: when any exist, the list itself is the body and any plain errors
        // are dropped, so two validation errors plus one message give a 400 whose body is just the
        // two validation errors.
        if (validationList.Count > 0)
        {
            // The body here is a raw list, not ProblemDetails, and the envelope filter only acts
            // on 2xx results, so this 400 is sent unwrapped.
            return new BadRequestObjectResult(validationList);
        }

        // For example, errors "Name required" and "Date invalid" become the Detail "Name required;
        // Date invalid".
        if (errorList.Count > 0)
        {
            // Non-field errors; joined into a single Detail string.
            return BadRequestWithDetail(string.Join("; ", errorList));
        }

        // When both lists are empty or null, a generic 400 is still returned rather than success.
        return BadRequestWithDetail("The request could not be processed.");
    }
}
