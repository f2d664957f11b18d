/*
 * Returns the custom lines of one kind, billable or expected, from the current organization's fee
 * schedule for an entity, sorted by payer name and then by creation time. A missing schedule gives
 * not found, while a schedule with no lines of that kind gives an empty list.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeScheduleCustomLines;

public record GetEntityFeeScheduleCustomLinesQuery(Guid EntityId, EntityFeeScheduleAmountKind Kind) : IRequest<Result<List<EntityFeeScheduleCustomLineDto>>>;

public record EntityFeeScheduleCustomLineDto(Guid Id, EntityFeeScheduleAmountKind Kind, string PayerName, string? PlaceOfServiceId,
    List<string> ServiceTypeCodes, decimal? AmountCharged, decimal? AmountAllowed, string? Notes);

public class GetEntityFeeScheduleCustomLinesQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetEntityFeeScheduleCustomLinesQuery, Result<List<EntityFeeScheduleCustomLineDto>>>
{
    public async Task<Result<List<EntityFeeScheduleCustomLineDto>>> Handle(GetEntityFeeScheduleCustomLinesQuery r, CancellationToken ct)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(ct);
        // The whole schedule is loaded with all of its lines, and the filter by kind and the
        // ordering then run in memory.
        var schedule = await db.EntityFeeSchedules.AsNoTracking().Include(s => s.CustomLines)
            .FirstOrDefaultAsync(s => s.EntityId == r.EntityId && s.OrganizationId == orgId, ct);
        if (schedule == null)
            return Result.NotFound();
        // The plain list is returned as a Result through Ardalis.Result's implicit conversion,
        // which marks it as a success.
        return schedule.CustomLines.Where(l => l.Kind == r.Kind).OrderBy(l => l.PayerName).ThenBy(l => l.CreatedAt)
            .Select(l => new EntityFeeScheduleCustomLineDto(l.Id, l.Kind, l.PayerName, l.PlaceOfServiceId, l.ServiceTypeCodes, l.AmountCharged,
                l.AmountAllowed, l.Notes)).ToList();
    }
}
