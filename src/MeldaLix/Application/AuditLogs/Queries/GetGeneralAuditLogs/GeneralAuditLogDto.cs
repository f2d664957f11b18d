/*
 * One audit entry as the general audit-log list returns it, with the acting user's email and name
 * when a matching user exists.
 */
namespace MeldaLix.Application.AuditLogs.Queries.GetGeneralAuditLogs;

public record GeneralAuditLogDto(Guid Id, DateTime Timestamp, string Action, string EntityName, string EntityId,
    string? UserId, string? UserEmail, string? UserName, string? Changes);
