/*
 * Turns exceptions that reach the ASP.NET Core exception handler into JSON ProblemDetails
 * responses with a matching status code, logging in the cancellation and database branches and for
 * unmatched exceptions. TryHandleAsync tries, in order: cancellation by the client, an exact-type
 * match in the handler dictionary, EF Core concurrency and update failures, and finally a generic
 * 500. It returns true on every path, so no exception is passed on to later handlers. In
 * Development the database and generic branches put raw exception text in Detail; other
 * environments get fixed messages.
 */
using MeldaLix.Application.Common.Exceptions;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Api.Infrastructure;

public class CustomExceptionHandler : IExceptionHandler
{
    private readonly ILogger<CustomExceptionHandler> _logger;
    private readonly IWebHostEnvironment _environment;
    /// <summary>
    /// Keyed by exact runtime type: a subclass of a listed exception does not match and falls
    /// through to the later checks.
    /// </summary>
    private readonly Dictionary<Type, Func<HttpContext, Exception, Task>> _exceptionHandlers;

    public CustomExceptionHandler(
        ILogger<CustomExceptionHandler> logger,
        IWebHostEnvironment environment)
    {
        _logger = logger;
        _environment = environment;

        _exceptionHandlers = new()
        {
            { typeof(ValidationException), HandleValidationException },
            { typeof(NotFoundException), HandleNotFoundException },
            { typeof(UnauthorizedAccessException), HandleUnauthorizedAccessException },
            { typeof(ForbiddenAccessException), HandleForbiddenAccessException },
        };
    }

    public async ValueTask<bool> TryHandleAsync(
    HttpContext httpContext,
    Exception exception,
    CancellationToken cancellationToken)
    {
        var exceptionType = exception.GetType();

        // This counts as a cancellation only when the request itself was aborted; an
        // OperationCanceledException from some other token goes on to the remaining branches and
        // ends as a 500.
        if (exception is OperationCanceledException && httpContext.RequestAborted.IsCancellationRequested)
        {
            await HandleOperationCanceledException(httpContext, exception);
            return true;
        }

        if (_exceptionHandlers.TryGetValue(exceptionType, out var handler))
        {
            await handler(httpContext, exception);
            return true;
        }

        // DbUpdateConcurrencyException derives from DbUpdateException, so it must be tested first
        // or it would be reported as a generic database error.
        if (exception is DbUpdateConcurrencyException concurrencyException)
        {
            await HandleDbUpdateConcurrencyException(httpContext, concurrencyException);
            return true;
        }

        if (exception is DbUpdateException dbUpdateException)
        {
            await HandleDbUpdateException(httpContext, dbUpdateException);
            return true;
        }

        await HandleUnhandledExceptionAsync(httpContext, exception);
        return true;
    }

    private async Task HandleOperationCanceledException(HttpContext httpContext, Exception ex)
    {
        _logger.LogDebug(ex, "Request was canceled. Path: {Path}", httpContext.Request.Path);

        // Nothing can be written once headers are sent, so in that case the handler only logs.
        if (httpContext.Response.HasStarted)
        {
            return;
        }

        httpContext.Response.StatusCode = 499;

        // Writing to a disconnected client can itself throw OperationCanceledException; it is
        // swallowed so the handler still reports the exception as handled.
        try
        {
            await httpContext.Response.WriteAsJsonAsync(new ProblemDetails
            {
                Status = 499,
                Title = "Request Canceled",
                Detail = "The request was canceled."
            });
        }
        catch (OperationCanceledException)
        {
            // Ignore: client already disconnected.
        }
    }

    private async Task HandleDbUpdateConcurrencyException(HttpContext httpContext, DbUpdateConcurrencyException ex)
    {
        _logger.LogWarning(ex, "Concurrency conflict. Path: {Path}", httpContext.Request.Path);

        httpContext.Response.StatusCode = StatusCodes.Status409Conflict;

        await httpContext.Response.WriteAsJsonAsync(new ProblemDetails
        {
            Status = StatusCodes.Status409Conflict,
            Title = "Concurrency Conflict",
            Detail = "The record was modified by another process. Please refresh and try again."
        });
    }

    private async Task HandleDbUpdateException(HttpContext httpContext, DbUpdateException ex)
    {
        // The inner exception's message is preferred, falling back to the exception's own message
        // when there is no inner exception.
        var innerMessage = ex.InnerException?.Message ?? ex.Message;

        // Classification is a case-insensitive text search: a message containing "constraint",
        // "foreign key" or "unique" counts as a constraint issue, giving a 409 and a Warning log;
        // anything else gives a 500 and an Error log.
        var isConstraintIssue =
            innerMessage.Contains("constraint", StringComparison.OrdinalIgnoreCase) ||
            innerMessage.Contains("foreign key", StringComparison.OrdinalIgnoreCase) ||
            innerMessage.Contains("unique", StringComparison.OrdinalIgnoreCase);

        // Request method, path, query, content type and length are logged to help reproduce the
        // failing write; absent values are logged as "(none)".
        _logger.Log(
            isConstraintIssue ? LogLevel.Warning : LogLevel.Error,
            ex,
            "Database update failed. Method: {Method}, Path: {Path}{QueryString}, ContentType: {ContentType}, ContentLength: {ContentLength}, IsConstraint: {IsConstraint}, InnerType: {InnerType}, InnerMessage: {InnerMessage}",
            httpContext.Request.Method,
            httpContext.Request.Path,
            httpContext.Request.QueryString.HasValue ? httpContext.Request.QueryString.Value : string.Empty,
            httpContext.Request.ContentType ?? "(none)",
            httpContext.Request.ContentLength?.ToString() ?? "(none)",
            isConstraintIssue,
            ex.InnerException?.GetType().FullName ?? "(none)",
            innerMessage);

        httpContext.Response.StatusCode = isConstraintIssue
            ? StatusCodes.Status409Conflict
            : StatusCodes.Status500InternalServerError;

        var detail = _environment.IsDevelopment()
            ? innerMessage
            : "A database error occurred while saving changes.";

        // Status is read back from the response, so the body agrees with the header in both the
        // 409 and the 500 case.
        await httpContext.Response.WriteAsJsonAsync(new ProblemDetails
        {
            Status = httpContext.Response.StatusCode,
            Title = isConstraintIssue ? "Conflict" : "Database Error",
            Detail = detail
        });
    }

    private async Task HandleUnhandledExceptionAsync(HttpContext httpContext, Exception exception)
    {
        _logger.LogError(
            exception,
            "Unhandled exception. Method: {Method}, Path: {Path}{QueryString}, ContentType: {ContentType}, ContentLength: {ContentLength}, Type: {Type}, InnerType: {InnerType}, InnerMessage: {InnerMessage}",
            httpContext.Request.Method,
            httpContext.Request.Path,
            httpContext.Request.QueryString.HasValue ? httpContext.Request.QueryString.Value : string.Empty,
            httpContext.Request.ContentType ?? "(none)",
            httpContext.Request.ContentLength?.ToString() ?? "(none)",
            exception.GetType().FullName,
            exception.InnerException?.GetType().FullName ?? "(none)",
            exception.InnerException?.Message ?? "(none)");

        httpContext.Response.StatusCode = StatusCodes.Status500InternalServerError;

        // In Development the full exception text, including the stack trace, is returned to the
        // client.
        var detail = _environment.IsDevelopment()
            ? exception.ToString()
            : "An error occurred while processing your request.";

        await httpContext.Response.WriteAsJsonAsync(new ProblemDetails
        {
            Status = StatusCodes.Status500InternalServerError,
            Type = "https://tools.ietf.org/html/rfc7231#section-6.6.1",
            Title = "An error occurred",
            Detail = detail
        });
    }

  
    private async Task HandleValidationException(HttpContext httpContext, Exception ex)
    {
        // The dictionary routes only ValidationException here, so the cast cannot fail.
        var exception = (ValidationException)ex;

        httpContext.Response.StatusCode = StatusCodes.Status400BadRequest;

        // The exception's Errors become the errors member of the 400 body.
        await httpContext.Response.WriteAsJsonAsync(new ValidationProblemDetails(exception.Errors)
        {
            Status = StatusCodes.Status400BadRequest,
            Type = "https://tools.ietf.org/html/rfc7231#section-6.5.1"
        });
    }

    private async Task HandleNotFoundException(HttpContext httpContext, Exception ex)
    {
        var exception = (NotFoundException)ex;

        httpContext.Response.StatusCode = StatusCodes.Status404NotFound;

        // The NotFoundException message is sent as Detail in every environment, unlike in the
        // database and unhandled branches.
        await httpContext.Response.WriteAsJsonAsync(new ProblemDetails
        {
            Status = StatusCodes.Status404NotFound,
            Type = "https://tools.ietf.org/html/rfc7231#section-6.5.4",
            Title = "The specified resource was not found.",
            Detail = exception.Message
        });
    }

    /// <summary>
    /// Matches the built-in UnauthorizedAccessException by exact type; the response has no Detail,
    /// so the exception message is not sent.
    /// </summary>
    private async Task HandleUnauthorizedAccessException(HttpContext httpContext, Exception ex)
    {
        httpContext.Response.StatusCode = StatusCodes.Status401Unauthorized;

        await httpContext.Response.WriteAsJsonAsync(new ProblemDetails
        {
            Status = StatusCodes.Status401Unauthorized,
            Title = "Unauthorized",
            Type = "https://tools.ietf.org/html/rfc7235#section-3.1"
        });
    }

    /// <summary>
    /// ForbiddenAccessException gets a 403 with a fixed title and no Detail.
    /// </summary>
    private async Task HandleForbiddenAccessException(HttpContext httpContext, Exception ex)
    {
        httpContext.Response.StatusCode = StatusCodes.Status403Forbidden;

        await httpContext.Response.WriteAsJsonAsync(new ProblemDetails
        {
            Status = StatusCodes.Status403Forbidden,
            Title = "Forbidden",
            Type = "https://tools.ietf.org/html/rfc7231#section-6.5.3"
        });
    }
}
