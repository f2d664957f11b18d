/*
 * Lists the users of one organization as a page of UserListItemDto. The handler builds one
 * IQueryable step by step: organization and status first, then a free-text search, then per-column
 * filters for name, email, role, creator, creation dates, MFA state and modules, then a sort. It
 * projects the result with GetUserDetailQueryHandler.ToDto and lets PaginatedList run it for the
 * requested page. All filters combine with AND, while the chosen search fields combine with OR.
 */
using MediatR;
using MeldaLix.Admin.Domain.Enums;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Users.Queries.GetUserDetail;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Users.Queries.GetUsers;

/// <summary>Users of an organization; search over searchField(s) (userName, email, roleName) or all of them.</summary>
public record GetUsersQuery(
    UserStatus? Status, string? Search, string? SearchField, string? SearchFields, string? SortBy, string? SortOrder,
    string? FilterUserName, string? FilterEmail, string? FilterRoleName, string? FilterModuleIds, bool? FilterMfaStatus,
    string? FilterCreatedBy, DateTime? FilterCreatedFrom, DateTime? FilterCreatedTo,
    Guid? OrganizationId, Guid? CurrentUserId, int PageNumber, int PageSize) : IRequest<PaginatedList<UserListItemDto>>;

public class GetUsersQueryHandler(IApplicationDbContext context) : IRequestHandler<GetUsersQuery, PaginatedList<UserListItemDto>>
{
    public Task<PaginatedList<UserListItemDto>> Handle(GetUsersQuery q, CancellationToken ct)
    {
        var users = context.Users.Where(u => u.OrganizationId == q.OrganizationId);
        if (q.Status.HasValue) users = users.Where(u => u.Status == q.Status);
        if (!string.IsNullOrWhiteSpace(q.Search))
        {
            var pattern = $"%{q.Search.Trim()}%";
            // SearchFields wins over SearchField, and names are lower-cased and trimmed, so
            // 'Email, roleName' searches email and role name. An empty list searches all three
            // fields, while a list of only unknown names matches no user.
            var fields = (q.SearchFields ?? q.SearchField ?? string.Empty).ToLowerInvariant()
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            bool all = fields.Length == 0, byName = all || fields.Contains("username"), byEmail = all || fields.Contains("email"),
                byRole = all || fields.Contains("rolename");
            // The term is wrapped in % and matched with ILike, a case-insensitive pattern match,
            // so 'ann' finds 'Joanna'.
            users = users.Where(u => (byName && EF.Functions.ILike(u.UserName, pattern))
                || (byEmail && EF.Functions.ILike(u.Email, pattern))
                || (byRole && u.Role != null && EF.Functions.ILike(u.Role.Name, pattern)));
        }
        if (!string.IsNullOrWhiteSpace(q.FilterUserName)) users = users.Where(u => EF.Functions.ILike(u.UserName, $"%{q.FilterUserName}%"));
        if (!string.IsNullOrWhiteSpace(q.FilterEmail)) users = users.Where(u => EF.Functions.ILike(u.Email, $"%{q.FilterEmail}%"));
        if (!string.IsNullOrWhiteSpace(q.FilterRoleName)) users = users.Where(u => u.Role != null && EF.Functions.ILike(u.Role.Name, $"%{q.FilterRoleName}%"));
        if (!string.IsNullOrWhiteSpace(q.FilterCreatedBy)) users = users.Where(u => u.CreatedBy != null && EF.Functions.ILike(u.CreatedBy, $"%{q.FilterCreatedBy}%"));
        if (q.FilterCreatedFrom.HasValue) users = users.Where(u => u.CreatedAt >= q.FilterCreatedFrom.Value.ToUniversalTime());
        // The end bound is exclusive and taken from CreatedEnd, while the start bound is inclusive
        // and converted to UTC first.
        if (q.FilterCreatedTo is { } to) users = users.Where(u => u.CreatedAt < CodeSetQueryExtensions.CreatedEnd(to));
        // A user counts as MFA-enabled when MFA is required for the user or for the whole
        // organization, or when a method other than None is set; the filter keeps users whose
        // state equals the requested value.
        if (q.FilterMfaStatus is { } mfa)
            users = users.Where(u => (u.MfaRequired || u.Organization!.MfaRequiredForAllUsers || u.MfaMethod != MfaMethod.None) == mfa);
        if (!string.IsNullOrWhiteSpace(q.FilterModuleIds))
        {
            // Entries are split on commas and trimmed, and an entry that does not parse becomes
            // Guid.Empty. A user matches when any of its module access rows holds one of the ids.
            var ids = q.FilterModuleIds.Split(',').Select(s => Guid.TryParse(s.Trim(), out var g) ? g : Guid.Empty).ToList();
            users = users.Where(u => u.ModuleAccess.Any(a => ids.Contains(a.ModuleId)));
        }

        var desc = string.Equals(q.SortOrder, "desc", StringComparison.OrdinalIgnoreCase);
        // A missing or unknown SortBy falls back to newest first by CreatedAt, ignoring SortOrder.
        users = (q.SortBy ?? string.Empty).ToLowerInvariant() switch
        {
            "email" => desc ? users.OrderByDescending(u => u.Email) : users.OrderBy(u => u.Email),
            "rolename" => desc ? users.OrderByDescending(u => u.Role!.Name) : users.OrderBy(u => u.Role!.Name),
            "status" => desc ? users.OrderByDescending(u => u.Status) : users.OrderBy(u => u.Status),
            "createdat" => desc ? users.OrderByDescending(u => u.CreatedAt) : users.OrderBy(u => u.CreatedAt),
            "username" => desc ? users.OrderByDescending(u => u.UserName) : users.OrderBy(u => u.UserName),
            _ => users.OrderByDescending(u => u.CreatedAt)
        };
        return PaginatedList<UserListItemDto>.CreateAsync(users.Select(GetUserDetailQueryHandler.ToDto), q.PageNumber, q.PageSize, ct);
    }
}
