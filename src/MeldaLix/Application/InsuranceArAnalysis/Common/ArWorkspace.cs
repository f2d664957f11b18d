/*
 * Gives the AR analysis handlers one place to reach the database, the caller's organization and
 * user, and file storage. FindAsync scopes each session lookup to the caller's organization. A
 * session's claim rows live as JSON in RowsJson: Rows reads them and SetRows writes them back. Log
 * only adds an event to the context, so the caller must save changes for it to persist. StoreAsync
 * uploads bytes and logs the storage key, and LatestFileAsync later finds the newest such event of
 * a kind and reads the file back into memory.
 */
using System.Text.Json;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Common;

/// <summary>What the AR analysis handlers share: the caller's sessions, their rows, log and stored files.</summary>
public class ArWorkspace(IApplicationDbContext db, ICurrentOrganizationIdProvider org, IUser user, IFileStorageService files)
{
    public IApplicationDbContext Db => db;

    public Task<Guid?> OrganizationIdAsync(CancellationToken ct) => org.GetCurrentOrganizationIdAsync(ct);

    /// <summary>The session when it belongs to the caller's organization, else null.</summary>
    public async Task<ARAnalysisSession?> FindAsync(Guid sessionId, CancellationToken ct)
    {
        // With no current organization this returns null before querying, so such a caller sees
        // every session as missing.
        var orgId = await org.GetCurrentOrganizationIdAsync(ct);
        return orgId is null ? null : await db.ARAnalysisSessions.FirstOrDefaultAsync(s => s.Id == sessionId && s.OrganizationId == orgId, ct);
    }

    /// <summary>
    /// When the user id parses as a Guid, this returns that user's first and last name joined and
    /// trimmed. If no user row matches, or the id does not parse, it falls back to the raw id
    /// string.
    /// </summary>
    public async Task<string?> UserNameAsync(CancellationToken ct) =>
        Guid.TryParse(user.Id, out var id)
            ? await db.Users.Where(u => u.Id == id).Select(u => (u.FirstName + " " + u.LastName).Trim()).FirstOrDefaultAsync(ct) ?? user.Id
            : user.Id;

    /// <summary>
    /// A JSON null literal deserializes to null and becomes an empty list; malformed JSON throws
    /// instead.
    /// </summary>
    public static List<ArClaimRow> Rows(ARAnalysisSession s) => JsonSerializer.Deserialize<List<ArClaimRow>>(s.RowsJson) ?? [];

    public static void SetRows(ARAnalysisSession s, List<ArClaimRow> rows) => s.RowsJson = JsonSerializer.Serialize(rows);

    /// <summary>
    /// This only adds the event to the change tracker; nothing is written until the caller saves
    /// the context.
    /// </summary>
    public void Log(ARAnalysisSession s, string message, ArAnalysisPipelineStage stage, ArSessionFileKind kind = ArSessionFileKind.None,
        string? fileName = null, string? path = null) =>
        db.ARAnalysisSessionEvents.Add(new ARAnalysisSessionEvent
        {
            ARAnalysisSessionId = s.Id, Stage = stage, Message = message, FileKind = kind, FileName = fileName, FileStoragePath = path
        });

    /// <summary>Stores a file of the session on disk and logs it as an event of its kind.</summary>
    public async Task StoreAsync(ARAnalysisSession s, ArSessionFileKind kind, string fileName, byte[] content, string message,
        ArAnalysisPipelineStage stage, CancellationToken ct)
    {
        // Files go under a folder named by the session id without hyphens. The content type passed
        // is always the xlsx type, whatever the file name.
        var stored = await files.UploadAsync(new MemoryStream(content), fileName, ArSheet.XlsxType, $"ar-analysis/{s.Id:N}", ct);
        // Only the name part of the file is logged, and the key returned by the upload becomes the
        // path that LatestFileAsync reads from.
        Log(s, message, stage, kind, Path.GetFileName(fileName), stored.Key);
    }

    /// <summary>The newest stored file of a kind, or null.</summary>
    public async Task<FileDto?> LatestFileAsync(Guid sessionId, ArSessionFileKind kind, CancellationToken ct)
    {
        // Events without a storage path are plain log entries and are skipped. When a kind was
        // stored more than once, the newest by OccurredAt wins.
        var ev = await db.ARAnalysisSessionEvents.AsNoTracking()
            .Where(e => e.ARAnalysisSessionId == sessionId && e.FileKind == kind && e.FileStoragePath != null)
            .OrderByDescending(e => e.OccurredAt).FirstOrDefaultAsync(ct);
        if (ev is null || await files.OpenReadAsync(ev.FileStoragePath!, ct) is not { } stream) return null;
        await using (stream)
        {
            using var copy = new MemoryStream();
            await stream.CopyToAsync(copy, ct);
            // A logged name ending in .csv, in any letter case, is served as text/csv; any other
            // name is served as xlsx.
            var type = ev.FileName!.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) ? "text/csv" : ArSheet.XlsxType;
            return new FileDto(copy.ToArray(), type, ev.FileName!);
        }
    }

    /// <summary>
    /// Buffers the whole stream into a byte array; the caller keeps the stream and must dispose of
    /// it.
    /// </summary>
    public static async Task<byte[]> BytesAsync(Stream stream, CancellationToken ct)
    {
        using var copy = new MemoryStream();
        await stream.CopyToAsync(copy, ct);
        return copy.ToArray();
    }
}
