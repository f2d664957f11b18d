/*
 * Adds one line to a fee schedule of the current organization and returns the line's Id.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FeeSchedules.Commands.CreateFeeScheduleLine;

public record CreateFeeScheduleLineCommand(Guid FeeScheduleId, string Zip, string CptHcpcs, string Modifier, decimal FeeAmount, decimal? Rv,
    PctcIndicator? PctcIndicator, decimal? Fee50th, decimal? Fee60th, decimal? Fee70th, decimal? Fee75th, decimal? Fee80th, decimal? Fee85th,
    decimal? Fee90th, decimal? Fee95th) : IRequest<Guid>, IFeeScheduleLineFields;

public class CreateFeeScheduleLineCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<CreateFeeScheduleLineCommand, Guid>
{
    public async Task<Guid> Handle(CreateFeeScheduleLineCommand request, CancellationToken ct)
    {
        var schedule = await FeeScheduleRules.GetAsync(db, await currentOrg.RequireOrganizationAsync(ct), request.FeeScheduleId, ct);
        // schedule.Id is stored rather than request.FeeScheduleId, so the line links only to a
        // schedule that GetAsync returned for this organization.
        var line = new FeeScheduleLine { FeeScheduleId = schedule.Id };
        // The line joins the context before SaveAsync copies the fields and stores them; the
        // update path uses the same helper.
        db.FeeScheduleLines.Add(line);
        await FeeScheduleLineRules.SaveAsync(db, line, request, ct);
        return line.Id;
    }
}
