/*
 * Creates an organization from the given profile values, saves it and returns its id.
 */
using MediatR;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.Organizations.Commands.CreateOrganization;

public record CreateOrganizationCommand(
    string Name, string? Industry = null, string? PhoneNumber = null, string? PrimaryAddress = null, string? City = null,
    string? State = null, string? ZipCode = null, string? Country = null, string? DefaultTimeZone = null) : IRequest<Guid>;

public class CreateOrganizationCommandHandler(IApplicationDbContext context) : IRequestHandler<CreateOrganizationCommand, Guid>
{
    public async Task<Guid> Handle(CreateOrganizationCommand r, CancellationToken ct)
    {
        // A null, empty or blank name throws a ValidationException on Name before anything is
        // added, and every other value may be null.
        if (string.IsNullOrWhiteSpace(r.Name)) throw new ValidationException("Name", "Organization name is required.");
        // Only Name is trimmed; the other values are stored exactly as passed.
        var organization = new Organization
        {
            Name = r.Name.Trim(), Industry = r.Industry, PhoneNumber = r.PhoneNumber, PrimaryAddress = r.PrimaryAddress, City = r.City,
            State = r.State, ZipCode = r.ZipCode, Country = r.Country, DefaultTimeZone = r.DefaultTimeZone
        };
        context.Organizations.Add(organization);
        await context.SaveChangesAsync(ct);
        // The id is read only after SaveChangesAsync has finished.
        return organization.Id;
    }
}
