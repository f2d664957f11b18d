/*
 * Checks and writes that payer commands run before saving. ValidateNameAsync and FindPlansAsync
 * only read the database; they return an error list or null to tell the caller what is wrong.
 * SetContacts only rebuilds the payer's in-memory contact collections, so the caller still has to
 * save.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.Payers.Models;

/// <summary>Rules and contact-list writes shared by payer create and update.</summary>
public static class PayerWriter
{
    /// <summary>
    /// Returns an empty list when the name is acceptable. A blank name gets only the required
    /// error. Otherwise the trimmed name is compared case-insensitively with the organization's
    /// payers, and exceptId (the payer being updated, or null on create) keeps a payer from
    /// clashing with its own name.
    /// </summary>
    public static async Task<List<ValidationError>> ValidateNameAsync(IApplicationDbContext db, Guid orgId, string? name, Guid? exceptId, CancellationToken ct)
    {
        var errors = new List<ValidationError>();
        if (string.IsNullOrWhiteSpace(name))
            errors.Add(new ValidationError("PayerName", "Payer name is required."));
        else if (await db.Payers.AnyAsync(p => p.OrganizationId == orgId && p.Id != exceptId && p.PayerName.ToLower() == name.Trim().ToLower(), ct))
            errors.Add(new ValidationError("PayerName", $"A payer named '{name.Trim()}' already exists."));
        return errors;
    }

    /// <summary>Loads the organization's plans with the given ids; null when any is unknown.</summary>
    public static async Task<List<Plan>?> FindPlansAsync(IApplicationDbContext db, Guid orgId, List<Guid>? ids, CancellationToken ct)
    {
        if (ids is null || ids.Count == 0) return new List<Plan>();
        var plans = await db.Plans.Where(p => p.OrganizationId == orgId && ids.Contains(p.Id)).ToListAsync(ct);
        // Duplicate ids are collapsed before counting, so ids A, A, B need two matching plans. Any
        // id that is not one of the organization's plans makes the counts differ and gives null.
        return plans.Count == ids.Distinct().Count() ? plans : null;
    }

    /// <summary>
    /// A null list leaves that collection as it is. A non-null list, even an empty one, is turned
    /// into new entities and assigned in place of the current collection.
    /// </summary>
    public static void SetContacts(Payer payer, List<PayerAddressItem>? addresses, List<PayerPhoneItem>? phones, List<PayerEmailItem>? emails)
    {
        if (addresses is not null)
            payer.Addresses = addresses.Select(a => new PayerAddress { AddressLine1 = a.AddressLine1, AddressLine2 = a.AddressLine2, City = a.City, State = a.State, Zip = a.Zip, Label = a.Label }).ToList();
        if (phones is not null)
            payer.PhoneNumbers = phones.Select(p => new PayerPhone { PhoneNumber = p.PhoneNumber, Label = p.Label }).ToList();
        if (emails is not null)
            payer.Emails = emails.Select(e => new PayerEmail { EmailAddress = e.EmailAddress, Label = e.Label }).ToList();
    }
}
