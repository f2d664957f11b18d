namespace MeldaLix.Application.Common.Models;

/// <summary>A file handed back to the caller: its bytes, content type and download name.</summary>
public record FileDto(byte[] Content, string ContentType, string FileName);
