/*
 * Gives each request a correlation id, reusing the first incoming X-Correlation-Id value or
 * generating a GUID, stores it in HttpContext.Items and echoes it in the response header before
 * calling the next middleware.
 */
namespace MeldaLix.Api.Infrastructure;

public class CorrelationIdMiddleware
{
    public const string CorrelationIdItemKey = "CorrelationId";
    public const string CorrelationIdHeaderName = "X-Correlation-Id";

    private readonly RequestDelegate _next;

    public CorrelationIdMiddleware(RequestDelegate next)
    {
        _next = next;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        var correlationId = context.Request.Headers[CorrelationIdHeaderName].FirstOrDefault()
                            ?? Guid.NewGuid().ToString();

        context.Items[CorrelationIdItemKey] = correlationId;
        context.Response.Headers.Append(CorrelationIdHeaderName, correlationId);

        await _next(context);
    }
}
