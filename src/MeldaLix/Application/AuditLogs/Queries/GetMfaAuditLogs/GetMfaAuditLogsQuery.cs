/*
 * Request for one organization's MFA audit entries, with an optional search term and a page number
 * and size.
 */
using MeldaLix.Application.Common.Models;
using MediatR;

namespace MeldaLix.Application.AuditLogs.Queries.GetMfaAuditLogs;

public record GetMfaAuditLogsQuery(Guid OrganizationId, string? Search, int PageNumber, int PageSize)
    : IRequest<PaginatedList<MfaAuditLogListItemDto>>;
