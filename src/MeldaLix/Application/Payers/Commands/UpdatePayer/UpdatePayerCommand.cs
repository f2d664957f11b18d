/*
 * Loads a payer of the given organization with its contacts and plans and refuses a name change.
 * It then links and unlinks plans, copies the other fields, passes the contacts to SetContacts and
 * saves.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Payers.Commands.UpdatePayer;

public record UpdatePayerCommand(
    Guid Id, string PayerName, string Aliases, PayerEntityType EntityType, PlanCategory? InsuranceSubCategory, PayerStatus Status,
    Guid OrganizationId, List<Guid>? PlanIdsToAdd, List<Guid>? PlanIdsToRemove,
    List<PayerAddressItem>? Addresses, List<PayerPhoneItem>? PhoneNumbers, List<PayerEmailItem>? Emails) : IRequest<Result>;

public class UpdatePayerCommandHandler(IApplicationDbContext db) : IRequestHandler<UpdatePayerCommand, Result>
{
    public async Task<Result> Handle(UpdatePayerCommand r, CancellationToken cancellationToken)
    {
        // AsSplitQuery loads the four collections in separate queries rather than one join.
        // payer.Plans must be loaded for the unlink loop below.
        var payer = await db.Payers.AsSplitQuery()
            .Include(p => p.Addresses).Include(p => p.PhoneNumbers).Include(p => p.Emails).Include(p => p.Plans)
            .FirstOrDefaultAsync(p => p.Id == r.Id && p.OrganizationId == r.OrganizationId, cancellationToken);
        // A payer of another organization counts as missing. The name check that follows is
        // ordinal, so even a case-only change is refused.
        if (payer is null)
            return Result.NotFound();
        // The payer name is immutable: a different name is refused.
        if (!string.Equals(r.PayerName?.Trim(), payer.PayerName, StringComparison.Ordinal))
            return Result.Invalid(new ValidationError("PayerName", "Payer name cannot be changed."));

        var toAdd = await PayerWriter.FindPlansAsync(db, r.OrganizationId, r.PlanIdsToAdd, cancellationToken);
        if (toAdd is null)
            return Result.NotFound();
        // Setting PayerId moves the plan to this payer, even if another payer held it.
        foreach (var plan in toAdd)
            plan.PayerId = payer.Id;
        // A plan is unlinked only if it is on this payer, listed in PlanIdsToRemove and absent
        // from PlanIdsToAdd. An id in both lists stays linked, and a null remove list unlinks
        // nothing.
        foreach (var plan in payer.Plans.Where(p => r.PlanIdsToRemove?.Contains(p.Id) == true && r.PlanIdsToAdd?.Contains(p.Id) != true))
            plan.PayerId = null;

        payer.Aliases = r.Aliases ?? string.Empty;
        payer.EntityType = r.EntityType;
        payer.InsuranceSubCategory = r.InsuranceSubCategory;
        payer.Status = r.Status;
        PayerWriter.SetContacts(payer, r.Addresses, r.PhoneNumbers, r.Emails);
        await db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}
