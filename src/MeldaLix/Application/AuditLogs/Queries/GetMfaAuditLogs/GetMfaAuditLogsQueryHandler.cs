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
        if (request.PageNumber < 1 || request.PageSize < 1)
            throw new ValidationException("pageNumber", "Page number and page size must be at least 1.");

        var rows = from l in db.MfaAuditLogs
                   where l.OrganizationId == request.OrganizationId
                   join u in db.Users on l.UserId equals u.Id into users
                   from u in users.DefaultIfEmpty()
                   select new MfaAuditLogListItemDto(l.Id, l.CreatedAt, l.UserId, u == null ? null : u.Email,
                       u == null ? null : u.FirstName + " " + u.LastName, l.Action, !l.Action.EndsWith("Failed"), l.Reason);
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var s = "%" + request.Search.Trim() + "%";
            rows = rows.Where(r => EF.Functions.ILike(r.EventType, s) || EF.Functions.ILike(r.Detail ?? "", s)
                || EF.Functions.ILike(r.UserEmail ?? "", s) || EF.Functions.ILike(r.UserName ?? "", s));
        }
        return PaginatedList<MfaAuditLogListItemDto>.CreateAsync(rows.OrderByDescending(r => r.Timestamp), request.PageNumber, request.PageSize, ct);
    }
}
