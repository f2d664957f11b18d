/*
 * Copies one fee schedule of the caller's organization, with all its lines, into a new schedule of
 * the same organization. The handler loads the source read-only with its lines and picks a code.
 * It lays the request's non-null values over the source's in a CreateFeeScheduleCommand and checks
 * them with FeeScheduleRules. It then applies them to a new schedule and rebuilds each line
 * through FeeScheduleLineRules. The copy and its lines are written in one SaveChangesAsync.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.FeeSchedules;
using MeldaLix.Application.FeeSchedules.Commands.CreateFeeSchedule;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Commands.FeeSchedules;

/// <summary>
/// Copies a schedule with its lines. With a body (UpdateFeeScheduleRequest) the copy takes the body's values: a value
/// field left out of it gives its default (Physician, inactive, MultiplierPct 0), and only its null fields come from the
/// source. Without a body the copy takes the source's values and a MultiplierPct of 5 (a 5% fee change), and its code is
/// the source code with "-COPY" (numbered when taken).
/// </summary>
public record CloneFeeScheduleCommand : IRequest<Result<CloneFeeScheduleResult>>
{
    /// <summary>
    /// The id of the source schedule; it must belong to the caller's organization.
    /// </summary>
    public Guid ScheduleId { get; init; }
    public string? ScheduleCode { get; init; }
    public FeeScheduleCategory? Category { get; init; }
    public string? State { get; init; }
    public FeeScheduleGeoType? GeoType { get; init; }
    public string? GeoCode { get; init; }
    public string? GeoName { get; init; }
    public BillingType? BillingType { get; init; }
    public List<int>? Years { get; init; }
    public List<int>? Quarters { get; init; }
    public CalculationModel? CalculationModel { get; init; }
    public string? AdoptFeeScheduleId { get; init; }
    /// <summary>
    /// Left null, the copy gets 5, not the source's value.
    /// </summary>
    public decimal? MultiplierPct { get; init; }
    public FeeScheduleCategory? FallbackCategory { get; init; }
    public FeeScheduleStatus? Status { get; init; }
    public string? Source { get; init; }
    public string? Notes { get; init; }
}

public record CloneFeeScheduleResult(Guid Id, string ScheduleCode, string Message);

public class CloneFeeScheduleCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<CloneFeeScheduleCommand, Result<CloneFeeScheduleResult>>
{
    public async Task<Result<CloneFeeScheduleResult>> Handle(CloneFeeScheduleCommand r, CancellationToken ct)
    {
        var orgId = await currentOrg.RequireOrganizationAsync(ct);
        // A schedule of another organization gives the same NotFound as a missing one.
        // AsNoTracking is used because the source is only read.
        var s = await db.FeeSchedules.AsNoTracking().Include(x => x.Lines).FirstOrDefaultAsync(x => x.Id == r.ScheduleId && x.OrganizationId == orgId, ct);
        if (s == null)
            return Result.NotFound();
        var code = r.ScheduleCode;
        // Runs only when no code was given. It tries CODE-COPY, then CODE-COPY2, CODE-COPY3 and so
        // on, until no schedule of the organization has that code, compared case-insensitively.
        // Example: ABC-COPY and abc-copy2 exist, so n=1 and n=2 are taken and n=3 gives ABC-COPY3.
        for (var n = 1; string.IsNullOrWhiteSpace(code); n++)
        {
            var candidate = $"{s.ScheduleCode}-COPY{(n > 1 ? n : "")}".ToLower();
            if (!await db.FeeSchedules.AnyAsync(x => x.OrganizationId == orgId && x.ScheduleCode.ToLower() == candidate, ct))
                code = $"{s.ScheduleCode}-COPY{(n > 1 ? n : "")}";
        }
        // Each null request value falls back to the source's value, except MultiplierPct, which
        // falls back to 5.
        var fields = new CreateFeeScheduleCommand(code, r.Category ?? s.Category, r.State ?? s.State, r.GeoType ?? s.GeoType, r.GeoCode ?? s.GeoCode,
            r.GeoName ?? s.GeoName, r.BillingType ?? s.BillingType, r.Years ?? s.Years, r.Quarters ?? s.Quarters, r.CalculationModel ?? s.CalculationModel,
            r.AdoptFeeScheduleId ?? s.AdoptFeeScheduleId, r.MultiplierPct ?? 5, r.FallbackCategory ?? s.FallbackCategory, r.Status ?? s.Status,
            r.Source ?? s.Source, r.Notes ?? s.Notes);
        // The rules are checked before the copy is added to the context.
        FeeScheduleRules.ThrowIfAny(await FeeScheduleRules.CheckAsync(db, orgId, null, fields, ct), "FeeSchedule");
        var copy = new FeeSchedule { OrganizationId = orgId };
        FeeScheduleRules.Apply(copy, fields);
        foreach (var line in s.Lines)
        {
            var l = new FeeScheduleLine();
            // Each line is rebuilt from its values alone, so the source line's id and its link to
            // the source schedule are not carried over.
            FeeScheduleLineRules.Apply(l, new FeeScheduleLineFields(line.Zip, line.CptHcpcs, line.Modifier, line.FeeAmount, line.Rv, line.PctcIndicator,
                line.Fee50th, line.Fee60th, line.Fee70th, line.Fee75th, line.Fee80th, line.Fee85th, line.Fee90th, line.Fee95th));
            copy.Lines.Add(l);
        }
        db.FeeSchedules.Add(copy);
        // A single save writes the new schedule together with all its lines.
        await db.SaveChangesAsync(ct);
        // The message reports both codes and the number of lines copied, for example 3 line(s).
        return new CloneFeeScheduleResult(copy.Id, copy.ScheduleCode, $"Fee schedule '{s.ScheduleCode}' cloned as '{copy.ScheduleCode}' with {copy.Lines.Count} line(s).");
    }
}
