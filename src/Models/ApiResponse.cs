namespace MeldaLix.Api.Models;

/// <summary>Envelope that ApiResponseEnvelopeFilter puts around every successful object result.</summary>
public class ApiResponse<T>
{
    public bool Success { get; set; } = true;
    public string? Message { get; set; }
    public T? Data { get; set; }

    public static ApiResponse<T> Ok(T? data = default, string? message = null) => new() { Data = data, Message = message };
}

public class EmptyResponse
{
}
