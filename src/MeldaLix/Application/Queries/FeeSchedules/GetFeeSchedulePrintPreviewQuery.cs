/*
 * Builds the data for a printable fee schedule view. The handler first confirms the schedule
 * belongs to the caller's organization. It then gets the schedule itself by sending the by-id
 * query through the mediator, loads every line in one oversized page, looks up the organization's
 * name and stamps the current UTC time. The ownership check must stay first: the by-id query
 * receives only the schedule id, so this check is what ties the request to the caller's
 * organization here.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.FeeSchedules;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleById;
using MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLines;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Queries.FeeSchedules;

/// <summary>Everything a printed schedule shows: the schedule, all its lines, the organization and when it was made.</summary>
public record GetFeeSchedulePrintPreviewQuery : IRequest<Result<FeeSchedulePrintPreviewDto>>
{
    public Guid FeeScheduleId { get; init; }
}

public record FeeSchedulePrintPreviewDto(string OrganizationName, DateTime GeneratedAt, FeeScheduleDetailDto Schedule, IReadOnlyCollection<FeeScheduleLineDto> Lines);

public class GetFeeSchedulePrintPreviewQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg, ISender sender)
    : IRequestHandler<GetFeeSchedulePrintPreviewQuery, Result<FeeSchedulePrintPreviewDto>>
{
    public async Task<Result<FeeSchedulePrintPreviewDto>> Handle(GetFeeSchedulePrintPreviewQuery r, CancellationToken ct)
    {
        var orgId = await currentOrg.RequireOrganizationAsync(ct);
        if (!await db.FeeSchedules.AnyAsync(s => s.Id == r.FeeScheduleId && s.OrganizationId == orgId, ct))
            return Result.NotFound();
        var schedule = await sender.Send(new GetFeeScheduleByIdQuery(r.FeeScheduleId), ct);
        // Page 1 with int.MaxValue as the size returns every line of the schedule in a single
        // page. orgId is passed through to PageAsync.
        var lines = await FeeScheduleLineDto.PageAsync(db, orgId, db.FeeScheduleLines.Where(l => l.FeeScheduleId == r.FeeScheduleId), 1, int.MaxValue, ct);
        // FirstAsync throws if no organization row matches orgId; it does not return a not-found
        // result.
        var organization = await db.Organizations.Where(o => o.Id == orgId).Select(o => o.Name).FirstAsync(ct);
        return new FeeSchedulePrintPreviewDto(organization, DateTime.UtcNow, schedule, lines.Items);
    }
}
