/*
 * Reads the current organization's fee schedule for one entity, using the shared list projection
 * for its fields and adding who last updated it. The filtered query q is built once and run twice:
 * first through EntityFeeScheduleListItemDto.Projection, which decides whether the answer is not
 * found, and then to read UpdatedBy alone.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeSchedules;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.EntityFeeSchedules.Queries.GetEntityFeeSchedule;

public record GetEntityFeeScheduleQuery(Guid EntityId) : IRequest<Result<EntityFeeScheduleDto>>;

/// <summary>
/// Detail form of the list item: the base copy constructor copies every list field, and this type
/// adds UpdatedBy.
/// </summary>
public record EntityFeeScheduleDto : EntityFeeScheduleListItemDto
{
    public EntityFeeScheduleDto(EntityFeeScheduleListItemDto item) : base(item) { }
    public string? UpdatedBy { get; init; }
}

public class GetEntityFeeScheduleQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : IRequestHandler<GetEntityFeeScheduleQuery, Result<EntityFeeScheduleDto>>
{
    public async Task<Result<EntityFeeScheduleDto>> Handle(GetEntityFeeScheduleQuery request, CancellationToken ct)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(ct);
        // AsNoTracking fits here because both reads only project values and change nothing.
        var q = db.EntityFeeSchedules.AsNoTracking().Where(s => s.EntityId == request.EntityId && s.OrganizationId == orgId);
        var item = await q.Select(EntityFeeScheduleListItemDto.Projection).FirstOrDefaultAsync(ct);
        if (item == null)
            return Result.NotFound();
        return new EntityFeeScheduleDto(item) { UpdatedBy = await q.Select(s => s.UpdatedBy).FirstAsync(ct) };
    }
}
