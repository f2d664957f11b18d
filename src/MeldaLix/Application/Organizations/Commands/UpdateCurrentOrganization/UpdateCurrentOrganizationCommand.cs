/*
 * Changes the profile of the organization a user belongs to, one optional field at a time. The
 * handler resolves the user's organization id, loads that organization, checks the name, copies
 * across each value that was sent and saves once. The request record mirrors the command without
 * UserId, and UserId is what decides which organization is changed.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Organizations.Commands.UpdateCurrentOrganization;

/// <summary>JSON body of PUT api/Organizations/current.</summary>
public record UpdateCurrentOrganizationRequest(
    string? Name = null, Guid? PrimaryAdministratorUserId = null, string? DefaultTimeZone = null, string? SystemDateFormat = null,
    string? SystemTimeFormat = null, string? LogoUrl = null, string? Industry = null, string? NumberOfEmployees = null,
    string? PhoneNumber = null, string? PrimaryAddress = null, string? City = null, string? State = null, string? ZipCode = null,
    string? Country = null, string? CompanyOverviewWebsite = null, string? AdminFirstName = null, string? AdminLastName = null,
    string? AdminJobTitle = null, string? AdminPhone = null, string? AdminEmail = null);

/// <summary>Updates the organization of the given user; null values are kept as they are.</summary>
public record UpdateCurrentOrganizationCommand(
    Guid UserId, string? Name, Guid? PrimaryAdministratorUserId, string? DefaultTimeZone, string? SystemDateFormat,
    string? SystemTimeFormat, string? LogoUrl, string? Industry, string? NumberOfEmployees, string? PhoneNumber,
    string? PrimaryAddress, string? City, string? State, string? ZipCode, string? Country, string? CompanyOverviewWebsite,
    string? AdminFirstName, string? AdminLastName, string? AdminJobTitle, string? AdminPhone, string? AdminEmail) : IRequest<Result>;

public class UpdateCurrentOrganizationCommandHandler(IApplicationDbContext context) : IRequestHandler<UpdateCurrentOrganizationCommand, Result>
{
    public async Task<Result> Handle(UpdateCurrentOrganizationCommand r, CancellationToken ct)
    {
        // For an unknown user, FirstOrDefaultAsync returns the default of OrganizationId instead
        // of throwing.
        var orgId = await context.Users.Where(u => u.Id == r.UserId).Select(u => u.OrganizationId).FirstOrDefaultAsync(ct);
        var o = await context.Organizations.FirstOrDefaultAsync(x => x.Id == orgId, ct);
        // If no organization has the resolved id, the handler returns NotFound and nothing is
        // written.
        if (o is null) return Result.NotFound();
        // The name is checked before any field is assigned, so an invalid name leaves the loaded
        // entity untouched. A null name skips the check, while an empty or blank string returns
        // Invalid.
        if (r.Name != null && string.IsNullOrWhiteSpace(r.Name)) return Result.Invalid(new ValidationError("Name", "Name cannot be empty."));
        // The name is trimmed only when it is sent; for example "  X  " is stored as "X".
        o.Name = r.Name?.Trim() ?? o.Name;
        // Each ?? keeps the stored value when null is sent, so no field can be cleared this way.
        // An empty string is not null and does overwrite; for example LogoUrl "" replaces the old
        // URL.
        o.PrimaryAdministratorUserId = r.PrimaryAdministratorUserId ?? o.PrimaryAdministratorUserId;
        o.DefaultTimeZone = r.DefaultTimeZone ?? o.DefaultTimeZone;
        o.SystemDateFormat = r.SystemDateFormat ?? o.SystemDateFormat;
        o.SystemTimeFormat = r.SystemTimeFormat ?? o.SystemTimeFormat;
        o.LogoUrl = r.LogoUrl ?? o.LogoUrl;
        o.Industry = r.Industry ?? o.Industry;
        o.NumberOfEmployees = r.NumberOfEmployees ?? o.NumberOfEmployees;
        o.PhoneNumber = r.PhoneNumber ?? o.PhoneNumber;
        o.PrimaryAddress = r.PrimaryAddress ?? o.PrimaryAddress;
        o.City = r.City ?? o.City;
        o.State = r.State ?? o.State;
        o.ZipCode = r.ZipCode ?? o.ZipCode;
        o.Country = r.Country ?? o.Country;
        o.CompanyOverviewWebsite = r.CompanyOverviewWebsite ?? o.CompanyOverviewWebsite;
        o.AdminFirstName = r.AdminFirstName ?? o.AdminFirstName;
        o.AdminLastName = r.AdminLastName ?? o.AdminLastName;
        o.AdminJobTitle = r.AdminJobTitle ?? o.AdminJobTitle;
        o.AdminPhone = r.AdminPhone ?? o.AdminPhone;
        o.AdminEmail = r.AdminEmail ?? o.AdminEmail;
        // All assigned fields go out together in this one SaveChangesAsync on the tracked entity.
        await context.SaveChangesAsync(ct);
        return Result.Success();
    }
}
