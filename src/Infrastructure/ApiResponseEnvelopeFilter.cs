using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using MeldaLix.Api.Models;

namespace MeldaLix.Api.Infrastructure;

/// <summary>
/// Result filter that wraps successful object results in ApiResponse&lt;T&gt; unless the body is already ProblemDetails or ApiResponse.
/// Optional success message is read from HttpContext.Items under <see cref="MessageKey"/>, as set by
/// <see cref="ControllerBaseExtensions.SetSuccessMessage"/>.
/// </summary>
public class ApiResponseEnvelopeFilter : IAlwaysRunResultFilter
{
    public const string MessageKey = "ApiResponse.Message";

    public void OnResultExecuting(ResultExecutingContext context)
    {
        // Only wrap object results (not FileResult, RedirectResult, etc.)
        if (context.Result is not ObjectResult objectResult)
        {
            return;
        }

        // Envelope only successful responses. Problem responses are handled by
        // the specific controller patterns / exception middleware.
        var statusCode = objectResult.StatusCode ?? StatusCodes.Status200OK;
        if (statusCode < StatusCodes.Status200OK || statusCode >= StatusCodes.Status300MultipleChoices)
        {
            return;
        }

        var value = objectResult.Value;

        // Empty responses become an empty success envelope.
        if (value is null)
        {
            objectResult.Value = ApiResponse<EmptyResponse>.Ok();
            return;
        }

        // Preserve ProblemDetails unchanged
        if (value is ProblemDetails)
        {
            return;
        }

        // Preserve already wrapped payloads
        if (value.GetType().IsGenericType &&
            value.GetType().GetGenericTypeDefinition() == typeof(ApiResponse<>))
        {
            return;
        }

        var wrapperType = typeof(ApiResponse<>).MakeGenericType(value.GetType());
        var wrapper = Activator.CreateInstance(wrapperType)!;

        var dataProperty = wrapperType.GetProperty(nameof(ApiResponse<object>.Data));
        dataProperty?.SetValue(wrapper, value);

        if (context.HttpContext.Items.TryGetValue(MessageKey, out var messageObj) &&
            messageObj is string message)
        {
            var messageProperty = wrapperType.GetProperty(nameof(ApiResponse<object>.Message));
            messageProperty?.SetValue(wrapper, message);
        }

        objectResult.Value = wrapper;
    }

    public void OnResultExecuted(ResultExecutedContext context)
    {
    }
}
