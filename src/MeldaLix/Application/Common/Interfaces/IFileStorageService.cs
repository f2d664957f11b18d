namespace MeldaLix.Application.Common.Interfaces;

public record FileUploadResult(bool Success, string? Key, string? Message = null);

/// <summary>Keeps uploaded and generated files; Key is the stored path that OpenReadAsync takes back.</summary>
public interface IFileStorageService
{
    Task<FileUploadResult> UploadAsync(Stream content, string fileName, string contentType, string folder, CancellationToken cancellationToken = default);

    Task<Stream?> OpenReadAsync(string path, CancellationToken cancellationToken = default);
}
