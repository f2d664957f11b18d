/*
 * Updates a user the caller may reach, loaded together with its ModuleAccess. The checks run in
 * order: email format, password length, email uniqueness among the other users, role existence and
 * module ids. The first failure is returned, and only after all checks pass are the fields copied
 * and saved.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Users.Commands.UpdateUser;

public record UpdateUserCommand(
    Guid Id, string? UserName, string Email, Guid? OrganizationId, Guid? RoleId, List<Guid> ModuleIds, UserStatus Status,
    string? NewPassword) : IRequest<Result>;

public class UpdateUserCommandHandler(IApplicationDbContext context, IUser currentUser, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<UpdateUserCommand, Result>
{
    public async Task<Result> Handle(UpdateUserCommand request, CancellationToken ct)
    {
        var user = await (await CurrentUsers.ReachableAsync(context, currentUser, currentOrg, ct)).Include(u => u.ModuleAccess).FirstOrDefaultAsync(u => u.Id == request.Id, ct);
        if (user is null) return Result.NotFound();
        if (string.IsNullOrWhiteSpace(request.Email) || !request.Email.Contains('@'))
            return Result.Invalid(new ValidationError("Email", "A valid email is required."));
        if (!string.IsNullOrEmpty(request.NewPassword) && request.NewPassword.Length < UserAccounts.MinPasswordLength)
            return Result.Invalid(new ValidationError("NewPassword", $"Password must be at least {UserAccounts.MinPasswordLength} characters."));
        var email = request.Email.Trim();
        // The user's own row is excluded, so keeping the same address or only changing its case is
        // not a conflict.
        if (await context.Users.AnyAsync(u => u.Id != user.Id && u.Email.ToLower() == email.ToLower(), ct))
            return Result.Conflict($"A user with email '{email}' already exists.");
        if (request.RoleId.HasValue && !await context.Roles.AnyAsync(r => r.Id == request.RoleId, ct))
            return Result.NotFound();
        if (!await UserModules.ReplaceAsync(context, user, request.ModuleIds, ct))
            return Result.Invalid(new ValidationError("ModuleIds", "Unknown module id."));

        // A blank UserName keeps the old name and a null OrganizationId keeps the old
        // organization, but RoleId is always overwritten, so null clears the role.
        if (!string.IsNullOrWhiteSpace(request.UserName)) user.UserName = request.UserName.Trim();
        user.Email = email;
        user.OrganizationId = request.OrganizationId ?? user.OrganizationId;
        user.RoleId = request.RoleId;
        user.Status = request.Status;
        // A blank NewPassword leaves the current password unchanged.
        if (!string.IsNullOrEmpty(request.NewPassword)) UserAccounts.SetPassword(user, request.NewPassword);
        await context.SaveChangesAsync(ct);
        return Result.Success();
    }
}
