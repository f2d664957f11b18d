/*
 * Reads a user of the current organization by Number and projects it with
 * GetUserDetailQueryHandler.ToDto inside the query.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Users.Queries.GetUserDetail;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Admin.Application.Users.Queries.GetUserById;

/// <summary>A user of the caller's organization by number.</summary>
public record GetUserByIdQuery : IRequest<Result<UserDetailDto>>
{
    public int UserId { get; init; }
}

public class GetUserByIdQueryHandler(IApplicationDbContext context, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetUserByIdQuery, Result<UserDetailDto>>
{
    public async Task<Result<UserDetailDto>> Handle(GetUserByIdQuery request, CancellationToken ct)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(ct);
        // This does not use the reachable-users set the admin-user commands use: any user of the
        // current organization matches, admin or not.
        var dto = await context.Users.Where(u => u.Number == request.UserId && u.OrganizationId == orgId)
            .Select(GetUserDetailQueryHandler.ToDto).FirstOrDefaultAsync(ct);
        // NotFound covers both an unknown number and a user of another organization.
        return dto is null ? Result.NotFound($"User {request.UserId} not found.") : dto;
    }
}
