/*
 * Edits a provider of the current organization and replaces its entity links. The provider is
 * found first, then field rules and NPI uniqueness are checked, and then the target entities are
 * resolved. The fields are assigned and saved only when every step passes.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Entities;
using MeldaLix.Application.EntityLocations.Commands.CreateEntityLocation;
using MeldaLix.Application.EntityProviders.Commands.CreateEntityProvider;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityProviders.Commands.UpdateEntityProvider;

/// <summary>Updates a provider and replaces its entity links with the given entities.</summary>
public class UpdateEntityProviderCommandHandler : IRequestHandler<UpdateEntityProviderCommand, Result>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public UpdateEntityProviderCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result> Handle(UpdateEntityProviderCommand r, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // Entities are included so that Clear below acts on the loaded links.
        var provider = await _db.EntityProviders.Include(p => p.Entities)
            .FirstOrDefaultAsync(p => p.Id == r.Id && p.OrganizationId == orgId, cancellationToken);
        if (provider == null)
            return Result.NotFound();
        var errors = EntityRules.Provider(r.ProviderName, r.Npi, r.Ssn, r.Credential, r.PrimarySpecialty);
        // Passing the provider's own id excludes it, so saving with an unchanged NPI does not
        // report a clash with itself.
        if (errors.Count == 0 && await CreateEntityProviderCommandHandler.NpiTakenAsync(_db, provider.OrganizationId, r.Npi, provider.Id, cancellationToken))
            errors.Add($"A provider with NPI {r.Npi.Trim()} already exists.");
        if (errors.Count > 0)
            return Result.Invalid(errors.ToValidationErrors());
        var entities = await CreateEntityLocationCommandHandler.FindEntitiesAsync(_db, provider.OrganizationId, r.EntityIds, cancellationToken);
        if (entities == null)
            return Result.NotFound();

        // Name and NPI are trimmed as in creation, keeping stored NPIs in the form that
        // NpiTakenAsync compares against.
        provider.ProviderName = r.ProviderName.Trim();
        provider.Npi = r.Npi.Trim();
        provider.Ssn = r.Ssn;
        provider.Credential = r.Credential;
        provider.PrimarySpecialty = r.PrimarySpecialty;
        provider.IsActive = r.IsActive;
        // Clearing and then adding leaves the link set equal to exactly the resolved entities.
        provider.Entities.Clear();
        provider.Entities.AddRange(entities);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
