/*
 * Updates a fee schedule of the current organization through the same check and Apply helpers that
 * creation uses.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FeeSchedules.Commands.UpdateFeeSchedule;

public record UpdateFeeScheduleCommand(
    Guid Id, string ScheduleCode, FeeScheduleCategory Category, string? State, FeeScheduleGeoType GeoType, string GeoCode, string GeoName,
    BillingType BillingType, List<int> Years, List<int> Quarters, CalculationModel CalculationModel, string? AdoptFeeScheduleId,
    decimal MultiplierPct, FeeScheduleCategory? FallbackCategory, FeeScheduleStatus Status, string? Source, string? Notes)
    : IRequest, IFeeScheduleFields;

public class UpdateFeeScheduleCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<UpdateFeeScheduleCommand>
{
    public async Task Handle(UpdateFeeScheduleCommand request, CancellationToken ct)
    {
        var orgId = await currentOrg.RequireOrganizationAsync(ct);
        // GetAsync limits the lookup to the organization just resolved.
        var schedule = await FeeScheduleRules.GetAsync(db, orgId, request.Id, ct);
        // Unlike creation, this passes the schedule's own Id to the check, and the check runs
        // before Apply, so the tracked entity is still unchanged when the check reports an error.
        FeeScheduleRules.ThrowIfAny(await FeeScheduleRules.CheckAsync(db, orgId, schedule.Id, request, ct), "FeeSchedule");
        FeeScheduleRules.Apply(schedule, request);
        await db.SaveChangesAsync(ct);
    }
}
