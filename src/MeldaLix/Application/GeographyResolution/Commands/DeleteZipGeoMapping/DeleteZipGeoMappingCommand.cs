/*
 * Deletes a mapping by id. GetAsync looks only within the current organization and throws
 * NotFoundException otherwise, so an id from another organization is never removed here.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Application.GeographyResolution.Commands.DeleteZipGeoMapping;

public record DeleteZipGeoMappingCommand(Guid Id) : IRequest;

public class DeleteZipGeoMappingCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<DeleteZipGeoMappingCommand>
{
    public async Task Handle(DeleteZipGeoMappingCommand request, CancellationToken ct)
    {
        db.ZipGeoMappings.Remove(await ZipGeoMappingRules.GetAsync(db, currentOrg, request.Id, ct));
        await db.SaveChangesAsync(ct);
    }
}
