/*
 * Immutable record shapes for the bodies that create and update a payer, with the address and
 * phone records shared by both; optional lists are null when omitted.
 */
using System;
using System.Collections.Generic;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers
{
    /// <summary>
    /// Only name, aliases and entity type are required; status and sub-category may stay null.
    /// </summary>
    public record CreatePayerRequest(
        string PayerName,
        string Aliases,
        PayerEntityType EntityType,
        PlanCategory? InsuranceSubCategory = null,
        PayerStatus? Status = null,
        List<Guid>? PlanIds = null,
        List<PayerAddressRequest>? Addresses = null,
        List<PayerPhoneRequest>? PhoneNumbers = null,
        List<PayerEmailRequest>? Emails = null);

    /// <summary>
    /// Status cannot be null here, and plan links change through separate add and remove id lists
    /// rather than one full list.
    /// </summary>
    public record UpdatePayerRequest(
        string PayerName,
        string Aliases,
        PayerEntityType EntityType,
        PlanCategory? InsuranceSubCategory,
        PayerStatus Status,
        List<Guid>? PlanIdsToAdd = null,
        List<Guid>? PlanIdsToRemove = null,
        List<PayerAddressRequest>? Addresses = null,
        List<PayerPhoneRequest>? PhoneNumbers = null,
        List<PayerEmailRequest>? Emails = null);

    /// <summary>
    /// Every part, including the second line and the label, is a non-nullable string.
    /// </summary>
    public record PayerAddressRequest(
        string AddressLine1,
        string AddressLine2,
        string City,
        string State,
        string Zip,
        string Label);

    public record PayerPhoneRequest(
        string PhoneNumber,
        string Label);
}
