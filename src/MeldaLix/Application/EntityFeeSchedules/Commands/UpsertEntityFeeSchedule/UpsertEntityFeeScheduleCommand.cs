/*
 * Sets both commercial-in amounts of an entity's fee schedule, billable and expected, in a single
 * save. The handler first checks that the entity belongs to the organization, then loads or
 * creates the schedule together with its custom lines, and calls ApplyAsync once for each kind.
 * ApplyAsync checks the strategy, removes or replaces that kind's custom lines, and returns the
 * Medicare percent to store. Errors from both kinds go into one list, and if it is not empty the
 * handler returns Invalid before SaveChangesAsync, so the tracked changes are never written.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityFeeSchedules.Commands.UpsertEntityFeeSchedule;

/// <summary>
/// Creates or replaces an entity's one fee schedule. A Medicare-percent strategy needs a percent above 0 (up to 1000) and drops
/// that kind's custom lines; a custom strategy takes its lines from the file given (which replaces them) or keeps the stored ones.
/// </summary>
public record UpsertEntityFeeScheduleCommand(Guid EntityId, Guid OrganizationId, CommercialInStrategy BillableCommercialInStrategy,
    decimal? BillableMedicarePercent, CommercialInStrategy ExpectedCommercialInStrategy, decimal? ExpectedMedicarePercent, bool FailIfExists,
    Stream? BillableFile, string? BillableFileName, Stream? ExpectedFile, string? ExpectedFileName) : IRequest<Result>;

public class UpsertEntityFeeScheduleCommandHandler(IApplicationDbContext db, ICustomFeeScheduleParser parser) : IRequestHandler<UpsertEntityFeeScheduleCommand, Result>
{
    public async Task<Result> Handle(UpsertEntityFeeScheduleCommand r, CancellationToken ct)
    {
        if (!await db.Entities.AnyAsync(e => e.Id == r.EntityId && e.OrganizationId == r.OrganizationId, ct))
            return Result.NotFound();
        // The custom lines are loaded with the schedule because ApplyAsync filters and removes
        // them by kind from this collection. This lookup uses only EntityId, since the
        // organization was checked against the entity just above.
        var schedule = await db.EntityFeeSchedules.Include(s => s.CustomLines).FirstOrDefaultAsync(s => s.EntityId == r.EntityId, ct);
        // FailIfExists turns the call into create-only: an existing schedule is reported as
        // invalid before anything is changed.
        if (schedule != null && r.FailIfExists)
            return Result.Invalid(new ValidationError("A fee schedule already exists for this entity."));
        // A new schedule is added to the context before validation runs; if validation then fails,
        // the handler returns before saving.
        if (schedule == null)
            db.EntityFeeSchedules.Add(schedule = new EntityFeeSchedule { EntityId = r.EntityId, OrganizationId = r.OrganizationId });

        var errors = new List<string>();
        schedule.BillableCommercialInStrategy = r.BillableCommercialInStrategy;
        schedule.ExpectedCommercialInStrategy = r.ExpectedCommercialInStrategy;
        // Whatever ApplyAsync returns is stored, including the null it returns for custom
        // strategies, so switching a kind to custom clears any earlier percent.
        schedule.BillableMedicarePercent = await ApplyAsync(schedule, EntityFeeScheduleAmountKind.BillableCommercialIn, r.BillableCommercialInStrategy,
            r.BillableMedicarePercent, r.BillableFile, r.BillableFileName, errors, ct);
        schedule.ExpectedMedicarePercent = await ApplyAsync(schedule, EntityFeeScheduleAmountKind.ExpectedCommercialIn, r.ExpectedCommercialInStrategy,
            r.ExpectedMedicarePercent, r.ExpectedFile, r.ExpectedFileName, errors, ct);
        if (errors.Count > 0)
            return Result.Invalid(errors.Select(e => new ValidationError(e)).ToList());
        await db.SaveChangesAsync(ct);
        return Result.Success();
    }

    /// <summary>Checks one kind and replaces its custom lines as the strategy says; returns the percent to store.</summary>
    private async Task<decimal?> ApplyAsync(EntityFeeSchedule schedule, EntityFeeScheduleAmountKind kind, CommercialInStrategy strategy, decimal? percent,
        Stream? file, string? fileName, List<string> errors, CancellationToken ct)
    {
        // This label prefixes every message for this kind, so errors from the billable and
        // expected kinds can be told apart in the one shared list.
        var label = kind == EntityFeeScheduleAmountKind.BillableCommercialIn ? "Billable" : "Expected";
        // An undefined strategy returns null at once, so this kind's custom lines are left
        // untouched.
        if (!Enum.IsDefined(strategy))
        {
            errors.Add($"{label} strategy is not a known value.");
            return null;
        }
        var old = schedule.CustomLines.Where(l => l.Kind == kind).ToList();
        if (strategy == CommercialInStrategy.MedicarePercent)
        {
            // The pattern rejects null, zero, negatives and anything over 1000: 1000 passes and
            // 1000.01 fails. The old lines are marked for removal and the percent is returned even
            // when it is invalid, because the recorded error stops the save anyway.
            if (percent is not (> 0 and <= 1000)) errors.Add($"{label} Medicare percent must be above 0 and at most 1000.");
            old.ForEach(l => db.EntityFeeScheduleCustomLines.Remove(l));
            return percent;
        }
        // When no new file is given, a custom strategy keeps the lines already stored; this is an
        // error only when there are none of this kind.
        if (file == null)
        {
            if (old.Count == 0) errors.Add($"{label} custom file is required.");
            return null;
        }
        // When no file name is given, the parser receives "upload.csv" in its place.
        var parsed = await parser.ParseAsync(file, fileName ?? "upload.csv", ct);
        errors.AddRange(parsed.Errors.Select(e => $"{label} file: {e}"));
        // If the file has any parse error, the stored lines of this kind stay in place.
        if (parsed.Errors.Count > 0)
            return null;
        // The lines from the file fully replace this kind's lines, while the other kind's lines
        // are left as they are.
        old.ForEach(l => db.EntityFeeScheduleCustomLines.Remove(l));
        foreach (var line in parsed.Lines)
            db.EntityFeeScheduleCustomLines.Add(new EntityFeeScheduleCustomLine
            {
                EntityFeeScheduleId = schedule.Id, Kind = kind, PayerName = line.PayerName, PlaceOfServiceId = line.PlaceOfServiceId, ServiceTypeCodes = line.ServiceTypeCodes,
                AmountCharged = line.AmountCharged, AmountAllowed = line.AmountAllowed, Notes = line.Notes
            });
        // Custom strategies keep no Medicare percent, so null is stored for this kind.
        return null;
    }
}
