/*
 * One row of the MFA audit list, with nullable fields for the user.
 */
namespace MeldaLix.Application.AuditLogs.Queries.GetMfaAuditLogs;

public record MfaAuditLogListItemDto(Guid Id, DateTime Timestamp, Guid? UserId, string? UserEmail, string? UserName,
    string EventType, bool Success, string? Detail);
