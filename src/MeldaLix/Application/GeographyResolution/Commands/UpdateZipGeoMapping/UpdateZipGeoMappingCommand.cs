/*
 * Updates an existing mapping. It is loaded within the current organization, then validated,
 * applied and saved by SaveAsync, whose uniqueness check excludes the mapping itself.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.GeographyResolution.Commands.UpdateZipGeoMapping;

public record UpdateZipGeoMappingCommand(ZipGeoFsCategory FsCategory, string State, string Zip, int Year, string? CaseMixGroupCode, string? GeoCode,
    string? Description, bool IsActive = true) : IRequest, IZipGeoMappingFields
{
    /// <summary>
    /// Id sits outside the positional parameters, so it is set with an initializer.
    /// </summary>
    public Guid Id { get; init; }
}

public class UpdateZipGeoMappingCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<UpdateZipGeoMappingCommand>
{
    public async Task Handle(UpdateZipGeoMappingCommand request, CancellationToken ct) =>
        await ZipGeoMappingRules.SaveAsync(db, await ZipGeoMappingRules.GetAsync(db, currentOrg, request.Id, ct), request, ct);
}
