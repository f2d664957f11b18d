/*
 * Deletes an entity's fee schedule within the current organization. The schedule is found by
 * entity Id together with organization Id, then removed and saved. When no schedule matches, the
 * handler answers not found and writes nothing.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityFeeSchedules.Commands.DeleteEntityFeeSchedule;

/// <summary>Removes the entity's fee schedule and its custom lines.</summary>
public record DeleteEntityFeeScheduleCommand(Guid EntityId) : IRequest<Result>;

public class DeleteEntityFeeScheduleCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<DeleteEntityFeeScheduleCommand, Result>
{
    public async Task<Result> Handle(DeleteEntityFeeScheduleCommand request, CancellationToken ct)
    {
        // The organization is read from the current context, not from the command, so passing the
        // entity Id of another organization finds no schedule and answers not found.
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(ct);
        var schedule = await db.EntityFeeSchedules.FirstOrDefaultAsync(s => s.EntityId == request.EntityId && s.OrganizationId == orgId, ct);
        if (schedule == null)
            return Result.NotFound();
        db.EntityFeeSchedules.Remove(schedule);
        await db.SaveChangesAsync(ct);
        return Result.Success();
    }
}
