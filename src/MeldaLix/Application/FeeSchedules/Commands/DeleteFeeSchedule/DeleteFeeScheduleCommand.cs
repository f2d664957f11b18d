/*
 * Looks up the schedule within the current organization, asks the adopter helper of the by-Id
 * query which schedules use it, and then either reports a conflict or marks the schedule deleted.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleById;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules.Commands.DeleteFeeSchedule;

/// <summary>Soft-deletes a schedule of the organization unless another schedule adopts it.</summary>
public record DeleteFeeScheduleCommand(Guid Id) : IRequest<Result>;

public class DeleteFeeScheduleCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<DeleteFeeScheduleCommand, Result>
{
    public async Task<Result> Handle(DeleteFeeScheduleCommand request, CancellationToken ct)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(ct);
        var schedule = await db.FeeSchedules.FirstOrDefaultAsync(s => s.Id == request.Id && s.OrganizationId == orgId, ct);
        if (schedule is null)
            return Result.NotFound();
        // Adopters are looked up by the schedule's organization, Id and code; with adopters "A"
        // and "B" the message ends "in use by A, B."
        var adopters = await GetFeeScheduleByIdQueryHandler.AdoptersAsync(db, schedule.OrganizationId, schedule.Id, schedule.ScheduleCode, ct);
        if (adopters.Count > 0)
            return Result.Conflict($"Fee schedule '{schedule.ScheduleCode}' cannot be deleted because it is in use by {string.Join(", ", adopters)}.");
        // Setting IsDeleted keeps the row, and nothing else on it changes.
        schedule.IsDeleted = true;
        await db.SaveChangesAsync(ct);
        return Result.Success();
    }
}
