/*
 * Removes one fee schedule line, found within the current organization, and saves.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;

namespace MeldaLix.Application.FeeSchedules.Commands.DeleteFeeScheduleLine;

public record DeleteFeeScheduleLineCommand(Guid Id) : IRequest;

public class DeleteFeeScheduleLineCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<DeleteFeeScheduleLineCommand>
{
    public async Task Handle(DeleteFeeScheduleLineCommand request, CancellationToken ct)
    {
        // Schedule deletion sets IsDeleted, but this calls Remove on the line that GetAsync
        // returns.
        db.FeeScheduleLines.Remove(await FeeScheduleLineRules.GetAsync(db, await currentOrg.RequireOrganizationAsync(ct), request.Id, ct));
        await db.SaveChangesAsync(ct);
    }
}
