using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;

namespace MeldaLix.Application.Support.Common;

/// <summary>An attachment: a form file part (File) or, in JSON, base64 content with its name.</summary>
public class SupportAttachmentDto
{
    public string? FileName { get; set; }
    public string? ContentType { get; set; }
    public string? ContentBase64 { get; set; }

    [JsonIgnore]
    public IFormFile? File { get; set; }
}
