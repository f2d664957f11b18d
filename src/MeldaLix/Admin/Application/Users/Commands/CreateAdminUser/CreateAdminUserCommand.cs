/*
 * Sends CreateUserCommand through the mediator to do the creation, then reloads the stored user to
 * build the response. The organization comes from the current-organization provider, the status is
 * Active, and the caller's id is passed when it parses as a GUID, otherwise null.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Users.Commands.CreateUser;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Admin.Application.Users.Commands.CreateAdminUser;

/// <summary>Creates an admin user in the caller's organization; the user is mailed a first-password link.</summary>
public record CreateAdminUserCommand : IRequest<Result<AdminUserDto>>
{
    public string UserName { get; init; } = string.Empty;
    public string Email { get; init; } = string.Empty;
    public string? FirstName { get; init; }
    public string? LastName { get; init; }
    public Guid? RoleId { get; init; }
    public List<Guid>? ModuleIds { get; init; }
}

public class CreateAdminUserCommandHandler(ISender sender, IApplicationDbContext context, ICurrentOrganizationIdProvider currentOrg, IUser currentUser)
    : IRequestHandler<CreateAdminUserCommand, Result<AdminUserDto>>
{
    public async Task<Result<AdminUserDto>> Handle(CreateAdminUserCommand request, CancellationToken ct)
    {
        var created = await sender.Send(new CreateUserCommand(request.UserName, request.Email, null,
            await currentOrg.GetCurrentOrganizationIdAsync(ct), request.RoleId, request.ModuleIds, UserStatus.Active,
            Guid.TryParse(currentUser.Id, out var callerId) ? callerId : null, true, request.FirstName, request.LastName), ct);
        // The inner result's errors and validation messages are merged into one Error result, so a
        // validation failure there comes back as an error, not as Invalid.
        if (!created.IsSuccess)
            return Result.Error(new ErrorList(created.Errors.Concat(created.ValidationErrors.Select(e => e.ErrorMessage))));
        // FirstAsync throws when no row has the id the inner command returned.
        var user = await context.Users.FirstAsync(u => u.Id == created.Value, ct);
        return AdminUserDto.From(user, "created");
    }
}
