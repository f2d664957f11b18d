/*
 * Deletes a plan of the current organization. It refuses with Conflict when ReferenceCounter
 * reports any record still pointing at the plan.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Plans.Commands.DeletePlan;

/// <summary>Deletes a plan of the current organization unless another record refers to it.</summary>
public record DeletePlanCommand(Guid Id) : IRequest<Result>;

public class DeletePlanCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<DeletePlanCommand, Result>
{
    public async Task<Result> Handle(DeletePlanCommand request, CancellationToken cancellationToken)
    {
        // The organization comes from the provider, not the request, so a plan of another
        // organization reads as NotFound.
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        var plan = await db.Plans.FirstOrDefaultAsync(p => p.Id == request.Id && p.OrganizationId == orgId, cancellationToken);
        if (plan is null)
            return Result.NotFound();
        var uses = await ReferenceCounter.CountAsync<Plan>(db, plan.Id, cancellationToken);
        // With uses = 3 the message reads "... in use by 3 record(s)." and nothing is removed.
        if (uses > 0)
            return Result.Conflict($"Plan '{plan.PlanName}' cannot be deleted because it is in use by {uses} record(s).");
        db.Plans.Remove(plan);
        await db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
