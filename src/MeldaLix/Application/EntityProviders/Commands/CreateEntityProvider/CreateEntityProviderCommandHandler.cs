/*
 * Validates and stores a new provider in the current organization. The organization id is read
 * first, and if there is none the handler returns Invalid. Field rules run next, and only if they
 * pass is the NPI checked against the organization's other providers. Entity ids are resolved by
 * CreateEntityLocationCommandHandler.FindEntitiesAsync; a null from it ends in NotFound before
 * anything is added.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Entities;
using MeldaLix.Application.EntityLocations.Commands.CreateEntityLocation;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Commands.CreateEntityProvider;

/// <summary>Creates a provider of the caller's organization (NPI unique there) linked to the given entities.</summary>
public class CreateEntityProviderCommandHandler : IRequestHandler<CreateEntityProviderCommand, Result<Guid>>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public CreateEntityProviderCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result<Guid>> Handle(CreateEntityProviderCommand r, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        if (orgId == null)
            return Result<Guid>.Invalid(new[] { "Organization context required." }.ToValidationErrors());
        var errors = EntityRules.Provider(r.ProviderName, r.Npi, r.Ssn, r.Credential, r.PrimarySpecialty);
        // The uniqueness query is skipped when field rules already failed, so a malformed NPI
        // reports only its rule errors and costs no database round trip.
        if (errors.Count == 0 && await NpiTakenAsync(_db, orgId.Value, r.Npi, null, cancellationToken))
            errors.Add($"A provider with NPI {r.Npi.Trim()} already exists.");
        if (errors.Count > 0)
            return Result<Guid>.Invalid(errors.ToValidationErrors());
        var entities = await CreateEntityLocationCommandHandler.FindEntitiesAsync(_db, orgId.Value, r.EntityIds, cancellationToken);
        if (entities == null)
            return Result<Guid>.NotFound();

        // Name and NPI are stored trimmed, which matches the trimmed value that NpiTakenAsync
        // compares; SSN is stored as given.
        var provider = new EntityProvider
        {
            OrganizationId = orgId.Value,
            ProviderName = r.ProviderName.Trim(),
            Npi = r.Npi.Trim(),
            Ssn = r.Ssn,
            Credential = r.Credential,
            PrimarySpecialty = r.PrimarySpecialty,
            IsActive = r.IsActive,
            Entities = entities,
        };
        _db.EntityProviders.Add(provider);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<Guid>.Success(provider.Id);
    }

    /// <summary>
    /// Shared with the update handler, where exceptId excludes the provider being edited; a null
    /// exceptId excludes nothing. Example: NPI ' 123 ' is trimmed to '123' before the comparison.
    /// </summary>
    internal static Task<bool> NpiTakenAsync(IApplicationDbContext db, Guid orgId, string npi, Guid? exceptId, CancellationToken cancellationToken)
    {
        npi = npi.Trim();
        return db.EntityProviders.AnyAsync(p => p.OrganizationId == orgId && p.Npi == npi && p.Id != exceptId, cancellationToken);
    }
}
