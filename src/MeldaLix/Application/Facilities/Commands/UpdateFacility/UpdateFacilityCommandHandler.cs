/*
 * Edits a facility of the current organization. The facility must match both id and organization,
 * or the handler returns NotFound. Field rules and the check that the target entity is in the same
 * organization then fill one error list. Only an empty list lets the shared Apply write the fields
 * before saving.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Entities;
using MeldaLix.Application.Facilities.Commands.CreateFacility;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Facilities.Commands.UpdateFacility;

public class UpdateFacilityCommandHandler : IRequestHandler<UpdateFacilityCommand, Result>
{
    private readonly IApplicationDbContext _db;
    private readonly ICurrentOrganizationIdProvider _currentOrg;

    public UpdateFacilityCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    {
        _db = db;
        _currentOrg = currentOrg;
    }

    public async Task<Result> Handle(UpdateFacilityCommand r, CancellationToken cancellationToken)
    {
        var orgId = await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        var facility = await _db.Facilities.FirstOrDefaultAsync(f => f.Id == r.Id && f.OrganizationId == orgId, cancellationToken);
        if (facility == null)
            return Result.NotFound();
        var errors = EntityRules.Facility(r.Name, r.FacilityType, r.AddressLine1, r.ZipCode, r.PosCode);
        // A facility may move to another entity, but only to one in the caller's organization. A
        // missing or foreign entity is reported as a validation error, not as NotFound.
        if (!await _db.Entities.AnyAsync(e => e.Id == r.EntityId && e.OrganizationId == orgId, cancellationToken))
            errors.Add("Entity not found.");
        if (errors.Count > 0)
            return Result.Invalid(errors.ToValidationErrors());

        CreateFacilityCommandHandler.Apply(facility, r.Name, r.FacilityType, r.AddressLine1, r.AddressLine2, r.ZipCode, r.EntityId, r.PosCode, r.IsActive);
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
