/*
 * Shows, plan by plan, how many rows elsewhere point at each plan of one payer in the caller's
 * organization. The payer and its plans are loaded once. ReferenceCounter then runs one query per
 * referencing foreign key for each plan, so the number of queries grows with the number of plans.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Payers.Queries.GetPayerPlanDeletionImpact;

/// <summary>Reports, for each plan of the payer, how many records use it and so whether it can be deleted.</summary>
public record GetPayerPlanDeletionImpactQuery(Guid Id) : IRequest<Result<PayerPlanDeletionImpactDto>>;

public record PlanDeletionImpactItem(Guid PlanId, string PlanName, int ReferenceCount, bool CanDelete);

public record PayerPlanDeletionImpactDto(Guid PayerId, string PayerName, int TotalPlans, int PlansInUse, List<PlanDeletionImpactItem> Plans);

public class GetPayerPlanDeletionImpactQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetPayerPlanDeletionImpactQuery, Result<PayerPlanDeletionImpactDto>>
{
    public async Task<Result<PayerPlanDeletionImpactDto>> Handle(GetPayerPlanDeletionImpactQuery request, CancellationToken cancellationToken)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        var payer = await db.Payers.AsNoTracking().Include(p => p.Plans)
            .FirstOrDefaultAsync(p => p.Id == request.Id && p.OrganizationId == orgId, cancellationToken);
        if (payer is null)
            return Result.NotFound();
        var items = new List<PlanDeletionImpactItem>();
        foreach (var plan in payer.Plans.OrderBy(p => p.PlanName))
        {
            // No entity types are ignored, so every mapped single-column foreign key to Plan adds
            // to the count.
            var count = await ReferenceCounter.CountAsync<Plan>(db, plan.Id, cancellationToken);
            items.Add(new PlanDeletionImpactItem(plan.Id, plan.PlanName, count, count == 0));
        }
        // PlansInUse counts the items with a non-zero count; for plans with 3 and 0 references it
        // is 1, and TotalPlans is 2.
        return new PayerPlanDeletionImpactDto(payer.Id, payer.PayerName, items.Count, items.Count(i => !i.CanDelete), items);
    }
}
