/*
 * Returns one schedule with its last editor and the codes of the schedules that adopt it. The
 * handler checks the organization through FeeScheduleRules.GetAsync, then builds the shared
 * FeeScheduleDto projection by id and adds the two detail fields.
 */
using MediatR;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeSchedules;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleById;

public record GetFeeScheduleByIdQuery(Guid Id) : IRequest<FeeScheduleDetailDto>;

/// <summary>A schedule with who changed it last and the codes of the schedules that adopt it.</summary>
public record FeeScheduleDetailDto : FeeScheduleDto
{
    /// <summary>
    /// Copies every field of the base DTO through the record copy constructor.
    /// </summary>
    public FeeScheduleDetailDto(FeeScheduleDto schedule) : base(schedule) { }
    public string? UpdatedBy { get; init; }
    public List<string> AdoptedBy { get; init; } = new();
}

public class GetFeeScheduleByIdQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetFeeScheduleByIdQuery, FeeScheduleDetailDto>
{
    public async Task<FeeScheduleDetailDto> Handle(GetFeeScheduleByIdQuery request, CancellationToken ct)
    {
        var orgId = await currentOrg.RequireOrganizationAsync(ct);
        var schedule = await FeeScheduleRules.GetAsync(db, orgId, request.Id, ct);
        // Only filtered by id, because GetAsync has already tied this id to the organization.
        var dto = await db.FeeSchedules.Where(s => s.Id == request.Id).Select(FeeScheduleDto.Projection).FirstAsync(ct);
        return new FeeScheduleDetailDto(dto) { UpdatedBy = schedule.UpdatedBy, AdoptedBy = await AdoptersAsync(db, orgId, schedule.Id, schedule.ScheduleCode, ct) };
    }

    /// <summary>Codes of the other schedules whose AdoptFeeScheduleId names this one.</summary>
    public static Task<List<string>> AdoptersAsync(IApplicationDbContext db, Guid orgId, Guid id, string code, CancellationToken ct)
    {
        // The schedule's code is lowercased and its id is in the lowercase default Guid form, so
        // both compare with the lowercased stored reference, in line with the case-insensitive
        // matching of FindByRefAsync.
        var refs = new[] { code.ToLower(), id.ToString() };
        // The schedule itself is left out; the codes come back sorted.
        return db.FeeSchedules.Where(s => s.OrganizationId == orgId && s.Id != id && s.AdoptFeeScheduleId != null && refs.Contains(s.AdoptFeeScheduleId.ToLower()))
            .OrderBy(s => s.ScheduleCode).Select(s => s.ScheduleCode).ToListAsync(ct);
    }
}
