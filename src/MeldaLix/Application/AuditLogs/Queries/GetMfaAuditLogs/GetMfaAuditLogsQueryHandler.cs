/*
 * Lists one organization's MFA audit entries, newest first, left-joined to users so entries
 * without a matching user still appear. An optional search narrows the rows, and paging is left to
 * PaginatedList.CreateAsync on the composed query.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.AuditLogs.Queries.GetMfaAuditLogs;

/// <summary>The organization's MFA events, newest first; search matches action, reason or the user.</summary>
public class GetMfaAuditLogsQueryHandler(IApplicationDbContext db) : IRequestHandler<GetMfaAuditLogsQuery, PaginatedList<MfaAuditLogListItemDto>>
{
    public Task<PaginatedList<MfaAuditLogListItemDto>> Handle(GetMfaAuditLogsQuery request, CancellationToken ct)
    {
        // Both values must be at least 1. The error is filed under pageNumber even when only the
        // size is bad.
        if (request.PageNumber < 1 || request.PageSize < 1)
            throw new ValidationException("pageNumber", "Page number and page size must be at least 1.");

        // Filter and order on the stored columns; a record built in Select can't be translated to SQL.
        var rows = from l in db.MfaAuditLogs
                   where l.OrganizationId == request.OrganizationId
                   join u in db.Users on l.UserId equals u.Id into users
                   from u in users.DefaultIfEmpty()
                   select new { l, u };
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            // The search text is trimmed and wrapped in % for a contains match, and ILike ignores
            // case. A null Reason or a missing user only drops those terms, not the row.
            var pattern = "%" + request.Search.Trim() + "%";
            rows = rows.Where(r => EF.Functions.ILike(r.l.Action, pattern) || (r.l.Reason != null && EF.Functions.ILike(r.l.Reason, pattern))
                || (r.u != null && (EF.Functions.ILike(r.u.Email, pattern) || EF.Functions.ILike(r.u.FirstName + " " + r.u.LastName, pattern))));
        }
        // Success is false only when Action ends with "Failed". User email and name are null when
        // no user matched.
        return PaginatedList<MfaAuditLogListItemDto>.CreateAsync(rows.OrderByDescending(r => r.l.CreatedAt)
            .Select(r => new MfaAuditLogListItemDto(r.l.Id, r.l.CreatedAt, r.l.UserId, r.u == null ? null : r.u.Email,
                r.u == null ? null : r.u.FirstName + " " + r.u.LastName, r.l.Action, !r.l.Action.EndsWith("Failed"), r.l.Reason)),
            request.PageNumber, request.PageSize, ct);
    }
}
