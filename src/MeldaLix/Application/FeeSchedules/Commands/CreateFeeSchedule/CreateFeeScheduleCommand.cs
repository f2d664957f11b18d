/*
 * Creates a fee schedule for the current organization once the shared rules have checked it, then
 * returns the new Id.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FeeSchedules.Commands.CreateFeeSchedule;

public record CreateFeeScheduleCommand(
    string ScheduleCode, FeeScheduleCategory Category, string? State, FeeScheduleGeoType GeoType, string GeoCode, string GeoName,
    BillingType BillingType, List<int> Years, List<int> Quarters, CalculationModel CalculationModel, string? AdoptFeeScheduleId,
    decimal MultiplierPct, FeeScheduleCategory? FallbackCategory, FeeScheduleStatus Status, string? Source = null, string? Notes = null)
    : IRequest<Guid>, IFeeScheduleFields;

public class CreateFeeScheduleCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<CreateFeeScheduleCommand, Guid>
{
    public async Task<Guid> Handle(CreateFeeScheduleCommand request, CancellationToken ct)
    {
        var orgId = await currentOrg.RequireOrganizationAsync(ct);
        // The checks run before the entity exists; null takes the place of the schedule Id that
        // the update path passes, since no stored schedule exists yet.
        FeeScheduleRules.ThrowIfAny(await FeeScheduleRules.CheckAsync(db, orgId, null, request, ct), "FeeSchedule");
        // The organization is set here and Apply copies the rest, so the command cannot choose
        // another organization.
        var schedule = new FeeSchedule { OrganizationId = orgId };
        FeeScheduleRules.Apply(schedule, request);
        db.FeeSchedules.Add(schedule);
        await db.SaveChangesAsync(ct);
        return schedule.Id;
    }
}
