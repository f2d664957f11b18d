/*
 * Saves uploaded streams as files beneath a root folder and opens them again by the relative key
 * that upload returns. Both paths go through Resolve, which refuses any key that would land
 * outside the root.
 */
using MeldaLix.Application.Common.Interfaces;
using Microsoft.Extensions.Configuration;

namespace MeldaLix.Infrastructure.Services;

/// <summary>Stores files on local disk under FileStorage:RootPath.</summary>
public class LocalFileStorageService : IFileStorageService
{
    private readonly string _root;

    public LocalFileStorageService(IConfiguration configuration)
    {
        // The root is made absolute once, so Resolve can compare full paths by prefix. Without the
        // setting, files go to an uploads folder under the working directory.
        _root = Path.GetFullPath(configuration["FileStorage:RootPath"] ?? "uploads");
    }

    public async Task<FileUploadResult> UploadAsync(Stream content, string fileName, string contentType, string folder, CancellationToken cancellationToken = default)
    {
        // The GUID prefix keeps same-named uploads apart, GetFileName drops any directory part of
        // the name, and backslashes become slashes. For example, folder docs with a.pdf gives
        // docs/<32 hex>_a.pdf.
        var key = Path.Combine(folder, $"{Guid.NewGuid():N}_{Path.GetFileName(fileName)}").Replace('\\', '/');
        var fullPath = Resolve(key);
        if (fullPath is null)
            return new FileUploadResult(false, null, "Invalid folder.");

        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        await using var file = File.Create(fullPath);
        await content.CopyToAsync(file, cancellationToken);
        return new FileUploadResult(true, key);
    }

    public Task<Stream?> OpenReadAsync(string path, CancellationToken cancellationToken = default)
    {
        var fullPath = Resolve(path);
        return Task.FromResult<Stream?>(fullPath != null && File.Exists(fullPath) ? File.OpenRead(fullPath) : null);
    }

    private string? Resolve(string key)
    {
        var fullPath = Path.GetFullPath(Path.Combine(_root, key));
        // The added separator stops a sibling folder such as uploads2 from passing for uploads,
        // and it also rejects the root itself. The ordinal comparison is case-sensitive.
        return fullPath.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? fullPath : null;
    }
}
