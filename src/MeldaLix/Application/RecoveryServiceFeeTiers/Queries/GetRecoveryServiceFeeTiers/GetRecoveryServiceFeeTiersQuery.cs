/*
 * Reads the caller's organization's fee tiers, ordered by MinAmount, as untracked DTOs.
 */
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.RecoveryServiceFeeTiers.Queries.GetRecoveryServiceFeeTiers;

public record GetRecoveryServiceFeeTiersQuery : IRequest<IReadOnlyList<RecoveryServiceFeeTierDto>>;

/// <summary>
/// TierRules.Check accepts a null MaxAmount only on the last tier of a sorted list.
/// </summary>
public record RecoveryServiceFeeTierDto(decimal MinAmount, decimal? MaxAmount, decimal FeePercent);

public class GetRecoveryServiceFeeTiersQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider org)
    : IRequestHandler<GetRecoveryServiceFeeTiersQuery, IReadOnlyList<RecoveryServiceFeeTierDto>>
{
    public async Task<IReadOnlyList<RecoveryServiceFeeTierDto>> Handle(GetRecoveryServiceFeeTiersQuery request, CancellationToken cancellationToken)
    {
        // Unlike the replace command, a missing organization id is not rejected here. The nullable
        // id goes straight into the filter rather than producing an error result.
        var orgId = await org.GetCurrentOrganizationIdAsync(cancellationToken);
        return await db.RecoveryServiceFeeTiers.AsNoTracking().Where(t => t.OrganizationId == orgId).OrderBy(t => t.MinAmount)
            .Select(t => new RecoveryServiceFeeTierDto(t.MinAmount, t.MaxAmount, t.FeePercent)).ToListAsync(cancellationToken);
    }
}
