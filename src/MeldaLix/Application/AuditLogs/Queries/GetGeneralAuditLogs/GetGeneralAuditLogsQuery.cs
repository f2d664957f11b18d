/*
 * Pages through one organization's audit entries, newest first, optionally narrowed to one action
 * and a search term. Each entry is left-joined to the user whose Guid, as text, equals its UserId,
 * so entries with no matching user are kept with null email and name.
 */
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.AuditLogs.Queries.GetGeneralAuditLogs;

public record GetGeneralAuditLogsQuery(Guid OrganizationId, string? Search, string? Action, int PageNumber, int PageSize)
    : IRequest<PaginatedList<GeneralAuditLogDto>>;

/// <summary>The organization's recorded changes, newest first; search matches record type, id, user or changes.</summary>
public class GetGeneralAuditLogsQueryHandler(IApplicationDbContext db)
    : IRequestHandler<GetGeneralAuditLogsQuery, PaginatedList<GeneralAuditLogDto>>
{
    public Task<PaginatedList<GeneralAuditLogDto>> Handle(GetGeneralAuditLogsQuery request, CancellationToken ct)
    {
        // Thrown before any query is built; the exception names "pageNumber" even when only the
        // page size is below 1.
        if (request.PageNumber < 1 || request.PageSize < 1)
            throw new ValidationException("pageNumber", "Page number and page size must be at least 1.");

        var logs = db.AuditLogs.Where(l => l.OrganizationId == request.OrganizationId);
        if (!string.IsNullOrWhiteSpace(request.Action))
            logs = logs.Where(l => l.Action.ToLower() == request.Action.Trim().ToLower());

        // Filter and order on the stored columns; a record built in Select can't be translated to SQL.
        var rows = from l in logs
                   join u in db.Users on l.UserId equals u.Id.ToString() into users
                   from u in users.DefaultIfEmpty()
                   select new { l, u };
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            // The term is wrapped in % for a contains match, and ILike makes it case-insensitive;
            // a % or _ in the term acts as a wildcard too.
            var pattern = "%" + request.Search.Trim() + "%";
            rows = rows.Where(r => EF.Functions.ILike(r.l.EntityName, pattern) || EF.Functions.ILike(r.l.EntityId, pattern)
                || (r.u != null && EF.Functions.ILike(r.u.Email, pattern)) || (r.l.Changes != null && EF.Functions.ILike(r.l.Changes, pattern)));
        }

        return PaginatedList<GeneralAuditLogDto>.CreateAsync(rows.OrderByDescending(r => r.l.Timestamp)
            .Select(r => new GeneralAuditLogDto(r.l.Id, r.l.Timestamp, r.l.Action, r.l.EntityName, r.l.EntityId, r.l.UserId,
                r.u == null ? null : r.u.Email, r.u == null ? null : r.u.FirstName + " " + r.u.LastName, r.l.Changes)),
            request.PageNumber, request.PageSize, ct);
    }
}
