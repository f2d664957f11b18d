/*
 * Looks up the organization of a user and maps it to OrganizationProfileDto, answering NotFound
 * when none comes back.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Organizations.Queries.GetCurrentOrganization;

public record OrganizationProfileDto(
    Guid Id, string Name, Guid? PrimaryAdministratorUserId, string? DefaultTimeZone, string? SystemDateFormat, string? SystemTimeFormat,
    string? LogoUrl, string? Industry, string? NumberOfEmployees, string? PhoneNumber, string? PrimaryAddress, string? City,
    string? State, string? ZipCode, string? Country, string? CompanyOverviewWebsite, string? AdminFirstName, string? AdminLastName,
    string? AdminJobTitle, string? AdminPhone, string? AdminEmail)
{
    /// <summary>
    /// From fills the record by position, so the arguments must keep the constructor's parameter
    /// order. Swapping two string? values would still compile.
    /// </summary>
    public static OrganizationProfileDto From(Organization o) => new(o.Id, o.Name, o.PrimaryAdministratorUserId, o.DefaultTimeZone,
        o.SystemDateFormat, o.SystemTimeFormat, o.LogoUrl, o.Industry, o.NumberOfEmployees, o.PhoneNumber, o.PrimaryAddress, o.City,
        o.State, o.ZipCode, o.Country, o.CompanyOverviewWebsite, o.AdminFirstName, o.AdminLastName, o.AdminJobTitle, o.AdminPhone, o.AdminEmail);
}

/// <summary>The organization of the given user.</summary>
public record GetCurrentOrganizationQuery(Guid UserId) : IRequest<Result<OrganizationProfileDto>>;

public class GetCurrentOrganizationQueryHandler(IApplicationDbContext context) : IRequestHandler<GetCurrentOrganizationQuery, Result<OrganizationProfileDto>>
{
    public async Task<Result<OrganizationProfileDto>> Handle(GetCurrentOrganizationQuery request, CancellationToken ct)
    {
        // Projects the user's Organization navigation in a single query, and an unknown user gives
        // null.
        var organization = await context.Users.Where(u => u.Id == request.UserId).Select(u => u.Organization).FirstOrDefaultAsync(ct);
        // The DTO converts implicitly to a successful Result, and Result.NotFound() converts to
        // the failed one.
        return organization is null ? Result.NotFound() : OrganizationProfileDto.From(organization);
    }
}
