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
        if (request.PageNumber < 1 || request.PageSize < 1)
            throw new ValidationException("pageNumber", "Page number and page size must be at least 1.");

        var logs = db.AuditLogs.Where(l => l.OrganizationId == request.OrganizationId);
        if (!string.IsNullOrWhiteSpace(request.Action))
            logs = logs.Where(l => l.Action.ToLower() == request.Action.Trim().ToLower());

        var rows = from l in logs
                   join u in db.Users on l.UserId equals u.Id.ToString() into users
                   from u in users.DefaultIfEmpty()
                   select new GeneralAuditLogDto(l.Id, l.Timestamp, l.Action, l.EntityName, l.EntityId, l.UserId,
                       u == null ? null : u.Email, u == null ? null : u.FirstName + " " + u.LastName, l.Changes);
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            var s = "%" + request.Search.Trim() + "%";
            rows = rows.Where(r => EF.Functions.ILike(r.EntityName, s) || EF.Functions.ILike(r.EntityId, s)
                || EF.Functions.ILike(r.UserEmail ?? "", s) || EF.Functions.ILike(r.Changes ?? "", s));
        }

        return PaginatedList<GeneralAuditLogDto>.CreateAsync(rows.OrderByDescending(r => r.Timestamp), request.PageNumber, request.PageSize, ct);
    }
}
