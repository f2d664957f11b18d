/*
 * Creates a payer for the organization named in the command. The name is validated, the requested
 * plans are loaded, and the payer is built with its contacts, saved and its id returned.
 * PayerWriter provides the validation, the plan lookup and the contact mapping.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Payers.Commands.CreatePayer;

public record CreatePayerCommand(
    string PayerName, string Aliases, PayerEntityType EntityType, PlanCategory? InsuranceSubCategory, Guid OrganizationId,
    PayerStatus Status, List<Guid>? PlanIds, List<PayerAddressItem>? Addresses, List<PayerPhoneItem>? PhoneNumbers, List<PayerEmailItem>? Emails)
    : IRequest<Result<Guid>>;

public class CreatePayerCommandHandler(IApplicationDbContext db) : IRequestHandler<CreatePayerCommand, Result<Guid>>
{
    public async Task<Result<Guid>> Handle(CreatePayerCommand r, CancellationToken cancellationToken)
    {
        // Validation errors return Invalid before any plan lookup or write.
        var errors = await PayerWriter.ValidateNameAsync(db, r.OrganizationId, r.PayerName, null, cancellationToken);
        if (errors.Count > 0)
            return Result.Invalid(errors);
        // An unknown plan id gives NotFound.
        var plans = await PayerWriter.FindPlansAsync(db, r.OrganizationId, r.PlanIds, cancellationToken);
        if (plans is null)
            return Result.NotFound();

        // Only PayerName is trimmed, a null Aliases is stored as an empty string, and the loaded
        // plans become the payer's Plans.
        var payer = new Payer
        {
            OrganizationId = r.OrganizationId, PayerName = r.PayerName.Trim(), Aliases = r.Aliases ?? string.Empty,
            EntityType = r.EntityType, InsuranceSubCategory = r.InsuranceSubCategory, Status = r.Status, Plans = plans
        };
        // Contacts are set on the payer before Add, so they are saved with it in the same
        // SaveChangesAsync.
        PayerWriter.SetContacts(payer, r.Addresses, r.PhoneNumbers, r.Emails);
        db.Payers.Add(payer);
        await db.SaveChangesAsync(cancellationToken);
        return payer.Id;
    }
}
