/*
 * Lists an organization's users ordered by e-mail, with an optional case-insensitive search. It
 * derives each user's MFA flags in memory after the database query.
 */
using Ardalis.Result;
using MeldaLix.Admin.Domain.Enums;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.SecurityAccess.Queries.GetSecurityUsers;

public record GetSecurityUsersQuery(Guid OrganizationId, string? Search) : IRequest<Result<List<SecurityUserDto>>>;

/// <summary>The organization's users with their MFA state; search matches e-mail or name.</summary>
public class GetSecurityUsersQueryHandler(IApplicationDbContext db) : IRequestHandler<GetSecurityUsersQuery, Result<List<SecurityUserDto>>>
{
    public async Task<Result<List<SecurityUserDto>>> Handle(GetSecurityUsersQuery request, CancellationToken ct)
    {
        var users = db.Users.Where(u => u.OrganizationId == request.OrganizationId);
        if (!string.IsNullOrWhiteSpace(request.Search))
        {
            // The trimmed search text is wrapped in % for a contains match. The name branch
            // matches against first and last name joined by a space, so a search can span both
            // names.
            var pattern = "%" + request.Search.Trim() + "%";
            users = users.Where(u => EF.Functions.ILike(u.Email, pattern) || EF.Functions.ILike(u.FirstName + " " + u.LastName, pattern));
        }
        // Raw columns are selected first and the DTO is built in memory, so the enum ToString
        // calls, name trimming and the UtcNow comparison run in .NET.
        var rows = await users.OrderBy(u => u.Email)
            .Select(u => new { u.Id, u.Email, u.FirstName, u.LastName, u.Status, u.MfaMethod, u.MfaRequired, u.ResetPasskeyExpiresAt,
                u.LastMfaVerifiedAt, OrgRequired = u.Organization!.MfaRequiredForAllUsers })
            .ToListAsync(ct);
        return rows.Select(u => new SecurityUserDto(u.Id, u.Email, (u.FirstName + " " + u.LastName).Trim(), u.Status.ToString(),
            u.MfaMethod.ToString(), u.MfaRequired, u.MfaRequired || u.OrgRequired || u.MfaMethod != MfaMethod.None,
            u.ResetPasskeyExpiresAt > DateTime.UtcNow, u.LastMfaVerifiedAt)).ToList();
    }
}
