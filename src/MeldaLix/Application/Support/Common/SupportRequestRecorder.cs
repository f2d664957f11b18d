/*
 * Shared machinery for support submissions. SupportSubmissionResult adds the stored id to the
 * Ardalis Result and builds Invalid results of any derived type. SupportRequestRecorder checks
 * required fields, and its RecordAsync stamps the organization, uploads every attachment, saves
 * the request and mails its text to the configured support address. Handlers call Required first
 * and call RecordAsync only when Required returns no errors.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace MeldaLix.Application.Support.Common;

/// <summary>Outcome of a support submission: the Ardalis status plus the id of the stored request.</summary>
public class SupportSubmissionResult : Result
{
    public Guid? Id { get; init; }

    /// <summary>
    /// The new() constraint lets one helper build either derived result type, and setting Status to
    /// Invalid makes callers see a validation failure rather than Ok.
    /// </summary>
    public static T Fail<T>(List<ValidationError> errors) where T : SupportSubmissionResult, new()
    {
        var result = new T();
        result.Status = ResultStatus.Invalid;
        result.ValidationErrors = errors;
        return result;
    }
}

/// <summary>
/// Base of the two handlers: stores a submission (with attachments) and mails it to Support:Email. A file part of a form
/// post that bound to no attachment (sent without a FileName field) is kept as well, under its own file name.
/// </summary>
public abstract class SupportRequestRecorder(IApplicationDbContext db, IFileStorageService files, IEmailSender email,
    ICurrentOrganizationIdProvider org, IConfiguration configuration, IHttpContextAccessor http)
{
    /// <summary>
    /// Returns one error per field whose value is null, empty or whitespace, in the order given; an
    /// empty list means all fields are present.
    /// </summary>
    public static List<ValidationError> Required(params (string Field, string? Value)[] fields) =>
        fields.Where(f => string.IsNullOrWhiteSpace(f.Value))
            .Select(f => new ValidationError(f.Field, $"{f.Field} is required.", null, ValidationSeverity.Error)).ToList();

    public async Task<Guid> RecordAsync(SupportRequest request, IReadOnlyList<SupportAttachmentDto>? attachments, CancellationToken ct)
    {
        request.OrganizationId = await org.GetCurrentOrganizationIdAsync(ct);
        var given = attachments ?? [];
        // File parts of a multipart post that no given attachment already holds become extra
        // entries with only File set; a JSON body or a missing HTTP context adds none. For
        // example, a form with two file parts where one is bound adds one entry.
        var unbound = http.HttpContext?.Request is { HasFormContentType: true } form
            ? form.Form.Files.Where(f => given.All(a => a.File != f)).Select(f => new SupportAttachmentDto { File = f }) : [];
        foreach (var a in given.Concat(unbound))
        {
            // A form file is read in preference to base64 content, and an entry with neither is
            // skipped without an error.
            Stream? content = a.File?.OpenReadStream()
                ?? (a.ContentBase64 is { Length: > 0 } b64 ? new MemoryStream(Convert.FromBase64String(b64)) : null);
            if (content == null) continue;
            await using (content)
            {
                var name = a.FileName ?? a.File?.FileName ?? "attachment";
                // Files are uploaded under support/ plus the request id. The name falls back to
                // the form file's name and then attachment, and the type falls back to
                // application/octet-stream.
                var stored = await files.UploadAsync(content, name, a.ContentType ?? a.File?.ContentType ?? "application/octet-stream", $"support/{request.Id}", ct);
                if (stored.Key != null) request.AttachmentKeys.Add(stored.Key);
            }
        }

        // The request is saved only after all uploads, so its AttachmentKeys go into the same
        // save, and the mail is sent only if that save completes.
        db.SupportRequests.Add(request);
        await db.SaveChangesAsync(ct);

        var body = $"{request.Kind} {request.Id}\nFrom user: {request.UserId} (organization {request.OrganizationId})\n"
            + $"Contact: {request.ContactEmail}\nCategory: {request.Category}\nPriority: {request.Priority}\nFrequency: {request.Frequency}\n\n"
            + $"{request.Description}\n\nProblem: {request.ProblemStatement}\nUse case: {request.UseCase}\n"
            + $"User agent: {request.UserAgent}\nAttachments: {string.Join(", ", request.AttachmentKeys)}";
        await email.SendAsync(configuration["Support:Email"] ?? "support@meldalix.local", $"[{request.Kind}] {request.Subject}", body, ct);
        return request.Id;
    }
}
