/*
 * Resolves the organization from the current-organization provider and loads the payer within it.
 * It then asks ReferenceCounter how often the payer is used and, only at zero, flags the payer
 * IsDeleted and saves.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Payers.Commands.DeletePayer;

/// <summary>Soft-deletes a payer of the current organization unless plans or other records still use it.</summary>
public record DeletePayerCommand(Guid Id) : IRequest<Result>;

public class DeletePayerCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg) : IRequestHandler<DeletePayerCommand, Result>
{
    public async Task<Result> Handle(DeletePayerCommand request, CancellationToken cancellationToken)
    {
        var orgId = await currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // A payer of another organization is treated the same as a missing id.
        var payer = await db.Payers.FirstOrDefaultAsync(p => p.Id == request.Id && p.OrganizationId == orgId, cancellationToken);
        if (payer is null)
            return Result.NotFound();
        // PayerAddress, PayerPhone and PayerEmail are passed to ReferenceCounter along with the
        // payer id, and any count above zero blocks the delete.
        var uses = await ReferenceCounter.CountAsync<Payer>(db, payer.Id, cancellationToken, typeof(PayerAddress), typeof(PayerPhone), typeof(PayerEmail));
        // For example, a count of 2 gives "...in use by 2 plan(s) or other record(s)."
        if (uses > 0)
            return Result.Conflict($"Payer '{payer.PayerName}' cannot be deleted because it is in use by {uses} plan(s) or other record(s).");
        // Only the flag is set; the row stays.
        payer.IsDeleted = true;
        await db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
