/*
 * Creates one ZIP-to-geography mapping for the current organization and returns its id.
 * Validation, normalization and saving are left to ZipGeoMappingRules.SaveAsync.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.FeeSchedules;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.GeographyResolution.Commands.CreateZipGeoMapping;

public record CreateZipGeoMappingCommand(ZipGeoFsCategory FsCategory, string State, string Zip, int Year, string? CaseMixGroupCode, string? GeoCode,
    string? Description, bool IsActive = true) : IRequest<Guid>, IZipGeoMappingFields;

public class CreateZipGeoMappingCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<CreateZipGeoMappingCommand, Guid>
{
    public async Task<Guid> Handle(CreateZipGeoMappingCommand request, CancellationToken ct)
    {
        var mapping = new ZipGeoMapping { OrganizationId = await currentOrg.RequireOrganizationAsync(ct) };
        // Added before SaveAsync so the SaveChangesAsync inside it inserts the new row; the id is
        // read only after that save.
        db.ZipGeoMappings.Add(mapping);
        await ZipGeoMappingRules.SaveAsync(db, mapping, request, ct);
        return mapping.Id;
    }
}
