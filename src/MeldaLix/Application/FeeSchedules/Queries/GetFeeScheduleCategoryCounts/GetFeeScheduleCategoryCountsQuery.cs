/*
 * Counts the current organization's schedules per category. Counts are grouped in the database
 * into a dictionary; every named category is then listed with a count, zero when it has no
 * schedules, and the total is the sum of the listed counts.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleCategoryCounts;

public record GetFeeScheduleCategoryCountsQuery : IRequest<FeeScheduleCategoryCountsDto>;

public record FeeScheduleCategoryCountDto(FeeScheduleCategory Category, string Name, int Count);

/// <summary>The organization's schedules per category (every category, zero included) and in total.</summary>
public record FeeScheduleCategoryCountsDto(int Total, List<FeeScheduleCategoryCountDto> Categories);

public class GetFeeScheduleCategoryCountsQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetFeeScheduleCategoryCountsQuery, FeeScheduleCategoryCountsDto>
{
    public async Task<FeeScheduleCategoryCountsDto> Handle(GetFeeScheduleCategoryCountsQuery request, CancellationToken ct)
    {
        // Unlike the other handlers, this one reads the organization id without requiring it.
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(ct);
        var counts = await db.FeeSchedules.Where(s => s.OrganizationId == orgId).GroupBy(s => s.Category)
            .Select(g => new { g.Key, Count = g.Count() }).ToDictionaryAsync(g => g.Key, g => g.Count, ct);
        // Every category comes from the enum list, so categories with no schedules still appear,
        // with GetValueOrDefault giving 0.
        var items = ReferenceDataItemDto.FromEnum<FeeScheduleCategory>()
            .Select(i => new FeeScheduleCategoryCountDto((FeeScheduleCategory)i.Value!.Value, i.Name, counts.GetValueOrDefault((FeeScheduleCategory)i.Value!.Value)))
            .ToList();
        // The total adds the listed items only.
        return new FeeScheduleCategoryCountsDto(items.Sum(i => i.Count), items);
    }
}
