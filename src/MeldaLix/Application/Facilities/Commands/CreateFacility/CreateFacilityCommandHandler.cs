/*
 * Creates a facility using the organization id supplied in the request. Field rules and the check
 * that the entity belongs to that organization add to one error list, so every problem is reported
 * together before anything is saved.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Entities;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Facilities.Commands.CreateFacility;

/// <summary>Creates a facility of an entity of the organization.</summary>
public class CreateFacilityCommandHandler : IRequestHandler<CreateFacilityCommand, Result<Guid>>
{
    private readonly IApplicationDbContext _db;

    public CreateFacilityCommandHandler(IApplicationDbContext db) => _db = db;

    public async Task<Result<Guid>> Handle(CreateFacilityCommand r, CancellationToken cancellationToken)
    {
        var errors = EntityRules.Facility(r.Name, r.FacilityType, r.AddressLine1, r.ZipCode, r.PosCode);
        if (!await _db.Entities.AnyAsync(e => e.Id == r.EntityId && e.OrganizationId == r.OrganizationId, cancellationToken))
            errors.Add("Entity not found.");
        if (errors.Count > 0)
            return Result<Guid>.Invalid(errors.ToValidationErrors());

        // OrganizationId is set only here; Apply never changes it, so an update keeps the
        // facility's organization.
        var facility = new Facility { OrganizationId = r.OrganizationId };
        Apply(facility, r.Name, r.FacilityType, r.AddressLine1, r.AddressLine2, r.ZipCode, r.EntityId, r.PosCode, r.IsActive);
        _db.Facilities.Add(facility);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<Guid>.Success(facility.Id);
    }

    /// <summary>
    /// Shared with the update handler so both write fields the same way. Name, type, first address
    /// line and zip are trimmed, while the second address line and POS code are stored as given.
    /// </summary>
    internal static void Apply(Facility facility, string name, string facilityType, string addressLine1, string? addressLine2,
        string zipCode, Guid entityId, string? posCode, bool isActive)
    {
        facility.Name = name.Trim();
        facility.FacilityType = facilityType.Trim();
        facility.AddressLine1 = addressLine1.Trim();
        facility.AddressLine2 = addressLine2;
        facility.ZipCode = zipCode.Trim();
        facility.EntityId = entityId;
        facility.PosCode = posCode;
        facility.IsActive = isActive;
    }
}
