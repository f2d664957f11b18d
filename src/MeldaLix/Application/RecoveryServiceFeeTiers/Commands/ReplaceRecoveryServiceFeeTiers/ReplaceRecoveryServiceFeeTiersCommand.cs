/*
 * Replaces the caller's organization's recovery service fee tiers as one set. The handler requires
 * an organization id, sorts the incoming tiers by MinAmount and validates them with
 * TierRules.Check. It then deletes every existing tier of the organization and inserts the new
 * ones, writing both in one SaveChangesAsync call. A null tier list is treated as empty; it passes
 * Check, so it clears all tiers.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.RecoveryServiceFeeTiers.Queries.GetRecoveryServiceFeeTiers;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.RecoveryServiceFeeTiers.Commands.ReplaceRecoveryServiceFeeTiers;

/// <summary>Replaces the organization's whole tier set.</summary>
public record ReplaceRecoveryServiceFeeTiersCommand(IReadOnlyList<RecoveryServiceFeeTierDto>? Tiers) : IRequest<Result>;

public class ReplaceRecoveryServiceFeeTiersCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider org)
    : IRequestHandler<ReplaceRecoveryServiceFeeTiersCommand, Result>
{
    public async Task<Result> Handle(ReplaceRecoveryServiceFeeTiersCommand request, CancellationToken cancellationToken)
    {
        if (await org.GetCurrentOrganizationIdAsync(cancellationToken) is not { } orgId)
            return Result.Unauthorized();
        // Sorting must happen before Check. The overlap rule compares each tier with the one
        // before it, which only works on a list ordered by MinAmount.
        var tiers = (request.Tiers ?? []).OrderBy(t => t.MinAmount).ToList();
        if (TierRules.Check(tiers) is { } error)
            return Result.Invalid(new ValidationError(nameof(request.Tiers), error));

        // The deletes and inserts are only staged here; the single SaveChangesAsync below writes
        // them together.
        db.RecoveryServiceFeeTiers.RemoveRange(await db.RecoveryServiceFeeTiers.Where(t => t.OrganizationId == orgId).ToListAsync(cancellationToken));
        db.RecoveryServiceFeeTiers.AddRange(tiers.Select(t => new RecoveryServiceFeeTier
        {
            OrganizationId = orgId, MinAmount = t.MinAmount, MaxAmount = t.MaxAmount, FeePercent = t.FeePercent
        }));
        await db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}

public static class TierRules
{
    /// <summary>The first rule a tier list (sorted by MinAmount) breaks, or null.</summary>
    public static string? Check(IReadOnlyList<RecoveryServiceFeeTierDto> tiers)
    {
        // Example: [0 to 1000 at 10%] followed by [1000 with no max at 5%] passes, because the
        // previous max of 1000 is not above the next min of 1000.
        for (var i = 0; i < tiers.Count; i++)
        {
            var t = tiers[i];
            if (t.MinAmount < 0) return "A tier's minimum amount cannot be negative.";
            // A null MaxAmount means no upper bound and skips this check. A max equal to the min
            // fails.
            if (t.MaxAmount is { } max && max <= t.MinAmount) return "A tier's maximum amount must be above its minimum.";
            // The bounds are inclusive, so 0 and 100 are both accepted.
            if (t.FeePercent is < 0 or > 100) return "A tier's fee percent must be between 0 and 100.";
            // A tier with no max is only allowed last, because a null previous max is reported as
            // an overlap. Touching bounds pass, since only prevMax greater than MinAmount fails.
            if (i > 0 && (tiers[i - 1].MaxAmount is not { } prevMax || prevMax > t.MinAmount)) return "Tiers must not overlap.";
        }
        return null;
    }
}
