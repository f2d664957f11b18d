/*
 * Updates one fee schedule line found within the current organization.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FeeSchedules.Commands.UpdateFeeScheduleLine;

/// <summary>
/// Carries the line Id plus every editable field, the same set as the create command except the
/// schedule Id.
/// </summary>
public record UpdateFeeScheduleLineCommand(Guid Id, string Zip, string CptHcpcs, string Modifier, decimal FeeAmount, decimal? Rv,
    PctcIndicator? PctcIndicator, decimal? Fee50th, decimal? Fee60th, decimal? Fee70th, decimal? Fee75th, decimal? Fee80th, decimal? Fee85th,
    decimal? Fee90th, decimal? Fee95th) : IRequest, IFeeScheduleLineFields;

public class UpdateFeeScheduleLineCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<UpdateFeeScheduleLineCommand>
{
    public async Task Handle(UpdateFeeScheduleLineCommand request, CancellationToken ct)
    {
        var line = await FeeScheduleLineRules.GetAsync(db, await currentOrg.RequireOrganizationAsync(ct), request.Id, ct);
        // SaveAsync is the same helper the create path uses, so both paths handle the fields the
        // same way; no separate SaveChangesAsync call follows here.
        await FeeScheduleLineRules.SaveAsync(db, line, request, ct);
    }
}
