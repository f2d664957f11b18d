/*
 * Holds an organization's insurance payer, with its aliases, entity type, optional sub-category
 * and status. Its child addresses, phone numbers, emails and plans hang off it, and the three
 * contact classes below each point back to the payer through PayerId.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Domain.Entities;

/// <summary>An insurance payer of an organization; soft-deleted (hidden by a query filter).</summary>
public class Payer : BaseAuditableEntity
{
    public Guid OrganizationId { get; set; }
    public string PayerName { get; set; } = string.Empty;
    /// <summary>
    /// All aliases are kept in one string that defaults to empty, not in a list.
    /// </summary>
    public string Aliases { get; set; } = string.Empty;
    public PayerEntityType EntityType { get; set; }
    public PlanCategory? InsuranceSubCategory { get; set; }
    public PayerStatus Status { get; set; }
    public bool IsDeleted { get; set; }
    public List<PayerAddress> Addresses { get; set; } = new();
    public List<PayerPhone> PhoneNumbers { get; set; } = new();
    public List<PayerEmail> Emails { get; set; } = new();
    public List<Plan> Plans { get; set; } = new();
}

/// <summary>
/// A payer's postal address. Every text part defaults to empty rather than null, and Id has no
/// default, unlike the base entities that create a Guid.
/// </summary>
public class PayerAddress
{
    public Guid Id { get; set; }
    public Guid PayerId { get; set; }
    public string AddressLine1 { get; set; } = string.Empty;
    public string AddressLine2 { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string Zip { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
}

public class PayerPhone
{
    public Guid Id { get; set; }
    public Guid PayerId { get; set; }
    public string PhoneNumber { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
}

/// <summary>
/// Unlike the labels of addresses and phone numbers, an email's label may be null.
/// </summary>
public class PayerEmail
{
    public Guid Id { get; set; }
    public Guid PayerId { get; set; }
    public string EmailAddress { get; set; } = string.Empty;
    public string? Label { get; set; }
}
