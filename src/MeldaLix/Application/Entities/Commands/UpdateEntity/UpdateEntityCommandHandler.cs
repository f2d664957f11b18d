/*
 * Updates one entity within its organization. The lookup matches both Id and OrganizationId, so an
 * entity that belongs to another organization answers not found. The new values are checked with
 * the same EntityRules.Entity rules the import uses, and only then copied onto the entity by
 * reusing the create handler's Apply with a CreateEntityCommand built from the same fields.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Entities.Commands.CreateEntity;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Entities.Commands.UpdateEntity;

public class UpdateEntityCommandHandler : IRequestHandler<UpdateEntityCommand, Result>
{
    private readonly IApplicationDbContext _db;

    public UpdateEntityCommandHandler(IApplicationDbContext db) => _db = db;

    public async Task<Result> Handle(UpdateEntityCommand r, CancellationToken cancellationToken)
    {
        var entity = await _db.Entities.FirstOrDefaultAsync(e => e.Id == r.Id && e.OrganizationId == r.OrganizationId, cancellationToken);
        if (entity == null)
            return Result.NotFound();

        // Validation runs after the lookup, so a missing entity is reported as not found even when
        // the submitted fields are also invalid.
        var errors = EntityRules.Entity(r.LegalName, r.GroupNpi, r.TaxId, r.Type, r.StateLicensedFacilityType, r.OtherTypeDescription, r.ContactEmail);
        if (errors.Count > 0)
            return Result.Invalid(errors.ToValidationErrors());

        CreateEntityCommandHandler.Apply(entity, new CreateEntityCommand(r.LegalName, r.Dba, r.GroupNpi, r.TaxId, r.Type, r.Specialties,
            r.StateLicensedFacilityType, r.OtherTypeDescription, r.OrganizationId, r.Status, r.ContactName, r.ContactRole, r.ContactEmail, r.ContactPhone));
        await _db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
