/*
 * Creates an entity. EntityRules checks the request first, and any errors come back as an Invalid
 * result before anything is added. Otherwise Apply copies the values onto a new entity of the
 * request's organization. The entity is then saved and its id returned.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.Entities.Commands.CreateEntity;

public class CreateEntityCommandHandler : IRequestHandler<CreateEntityCommand, Result<Guid>>
{
    private readonly IApplicationDbContext _db;

    public CreateEntityCommandHandler(IApplicationDbContext db) => _db = db;

    public async Task<Result<Guid>> Handle(CreateEntityCommand request, CancellationToken cancellationToken)
    {
        // All checks run before the entity is added, so an invalid request leaves the context
        // unchanged.
        var errors = EntityRules.Entity(request.LegalName, request.GroupNpi, request.TaxId, request.Type,
            request.StateLicensedFacilityType, request.OtherTypeDescription, request.ContactEmail);
        if (errors.Count > 0)
            return Result<Guid>.Invalid(errors.ToValidationErrors());

        var entity = new Entity { OrganizationId = request.OrganizationId };
        Apply(entity, request);
        _db.Entities.Add(entity);
        await _db.SaveChangesAsync(cancellationToken);
        return Result<Guid>.Success(entity.Id);
    }

    /// <summary>
    /// Internal and static, so it can be called without a handler instance; it sets every value
    /// except OrganizationId.
    /// </summary>
    internal static void Apply(Entity entity, CreateEntityCommand r)
    {
        // LegalName and TaxId are trimmed, so they must not be null; the other strings are stored
        // as given.
        entity.LegalName = r.LegalName.Trim();
        entity.Dba = r.Dba;
        entity.GroupNpi = r.GroupNpi;
        entity.TaxId = r.TaxId.Trim();
        entity.Type = r.Type;
        // Duplicates are dropped in first-seen order: [A, B, A] is stored as [A, B]. A null list
        // throws.
        entity.Specialties = r.Specialties.Distinct().ToList();
        entity.StateLicensedFacilityType = r.StateLicensedFacilityType;
        entity.OtherTypeDescription = r.OtherTypeDescription;
        entity.Status = r.Status;
        entity.ContactName = r.ContactName;
        entity.ContactRole = r.ContactRole;
        entity.ContactEmail = r.ContactEmail;
        entity.ContactPhone = r.ContactPhone;
    }
}
