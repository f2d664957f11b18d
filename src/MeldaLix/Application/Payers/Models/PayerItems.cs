/*
 * Immutable records that carry a payer's addresses, phones, emails and linked plans into and out
 * of the payer handlers.
 */
namespace MeldaLix.Application.Payers.Models;

public record PayerAddressItem(string AddressLine1, string AddressLine2, string City, string State, string Zip, string Label);

public record PayerPhoneItem(string PhoneNumber, string Label);

public record PayerEmailItem(string EmailAddress, string? Label);

public record PayerPlanItem(Guid PlanId, string PlanName, MeldaLix.Domain.Enums.PayerStatus Status);
