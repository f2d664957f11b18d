/*
 * Creates a user account. The handler validates the name, the email and an optional password,
 * returns Conflict for an email any user already has (compared case-insensitively) and NotFound
 * for an unknown role. It then builds the User and assigns modules through
 * UserModules.ReplaceAsync. Finally it either sets the given password or sends the first-password
 * mail, and then adds and saves the user.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace MeldaLix.Application.Users.Commands.CreateUser;

/// <summary>Creates a user; without a password the user gets a mail with the first-password link.</summary>
public record CreateUserCommand(
    string UserName, string Email, string? Password, Guid? OrganizationId, Guid? RoleId, List<Guid>? ModuleIds,
    UserStatus Status, Guid? CreatedByUserId, bool IsAdminUser = false, string? FirstName = null, string? LastName = null) : IRequest<Result<Guid>>;

public class CreateUserCommandHandler(IApplicationDbContext context, IEmailSender email, IConfiguration configuration)
    : IRequestHandler<CreateUserCommand, Result<Guid>>
{
    public async Task<Result<Guid>> Handle(CreateUserCommand request, CancellationToken ct)
    {
        // Field errors are collected so one Invalid result reports all of them; for example, a
        // blank name and an email without '@' give two errors.
        var errors = new List<ValidationError>();
        if (string.IsNullOrWhiteSpace(request.UserName)) errors.Add(new ValidationError("UserName", "User name is required."));
        if (string.IsNullOrWhiteSpace(request.Email) || !request.Email.Contains('@')) errors.Add(new ValidationError("Email", "A valid email is required."));
        // An empty password passes and leads to the mailed link below, while a non-empty one must
        // reach MinPasswordLength.
        if (!string.IsNullOrEmpty(request.Password) && request.Password.Length < UserAccounts.MinPasswordLength)
            errors.Add(new ValidationError("Password", $"Password must be at least {UserAccounts.MinPasswordLength} characters."));
        if (errors.Count > 0) return Result.Invalid(errors);

        var emailAddress = request.Email.Trim();
        // The duplicate check spans all users, not only the target organization.
        if (await context.Users.AnyAsync(u => u.Email.ToLower() == emailAddress.ToLower(), ct))
            return Result.Conflict($"A user with email '{emailAddress}' already exists.");
        if (request.RoleId.HasValue && !await context.Roles.AnyAsync(r => r.Id == request.RoleId, ct))
            return Result.NotFound("Role not found.");

        var user = new User
        {
            UserName = request.UserName.Trim(), Email = emailAddress, OrganizationId = request.OrganizationId, RoleId = request.RoleId,
            Status = request.Status, IsAdminUser = request.IsAdminUser, FirstName = request.FirstName ?? string.Empty,
            LastName = request.LastName ?? string.Empty, CreatedBy = request.CreatedByUserId?.ToString()
        };
        if (!await UserModules.ReplaceAsync(context, user, request.ModuleIds, ct))
            return Result.Invalid(new ValidationError("ModuleIds", "Unknown module id."));
        // The link is sent before the user is saved, and the save below also stores any change the
        // link step makes to the user.
        if (!string.IsNullOrEmpty(request.Password))
            UserAccounts.SetPassword(user, request.Password);
        else
            await UserAccounts.SendPasswordLinkAsync(user, false, email, configuration, ct);

        context.Users.Add(user);
        await context.SaveChangesAsync(ct);
        return user.Id;
    }
}
