/*
 * Validation helpers that never throw for bad input. Each rule method takes raw field values and
 * returns a list of messages, which is empty when every check passes. Callers either turn that
 * list into a Result.Invalid or prefix each message with a row number. HasDigits is the shared
 * check for numeric identifiers, TryEnum and ParseActive read spreadsheet cells, and
 * ToValidationErrors adapts the messages to Ardalis validation errors.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Entities;

/// <summary>Field rules of entities, locations, providers and facilities, shared by the commands and the imports.</summary>
public static class EntityRules
{
    /// <summary>
    /// Dashes are removed and outer spaces trimmed before the count, so "12-3456789" passes for
    /// length 9. Spaces inside the value make All(char.IsDigit) false. Null is treated as empty,
    /// and it fails unless 0 is one of the lengths passed.
    /// </summary>
    public static bool HasDigits(string? value, params int[] lengths)
    {
        var digits = (value ?? string.Empty).Replace("-", string.Empty).Trim();
        return digits.All(char.IsDigit) && lengths.Contains(digits.Length);
    }

    public static List<string> Entity(string? legalName, string? groupNpi, string? taxId, EntityType type,
        string? stateLicensedFacilityType, string? otherTypeDescription, string? contactEmail)
    {
        var errors = new List<string>();
        if (string.IsNullOrWhiteSpace(legalName)) errors.Add("Legal name is required.");
        // Tax ID is required: a null or blank value fails HasDigits and gets this message. Group
        // NPI, on the next line, is checked only when a value is present.
        if (!HasDigits(taxId, 9)) errors.Add("Tax ID must have 9 digits.");
        if (!string.IsNullOrWhiteSpace(groupNpi) && !HasDigits(groupNpi, 10)) errors.Add("Group NPI must have 10 digits.");
        // Enum.IsDefined catches integer values that match no named member, such as
        // (EntityType)999, which the compiler allows in a cast.
        if (!Enum.IsDefined(type)) errors.Add("Entity type is not valid.");
        if (type == EntityType.StateLicensedFacility && string.IsNullOrWhiteSpace(stateLicensedFacilityType))
            errors.Add("State licensed facility type is required for a state licensed facility.");
        if (type == EntityType.Other && string.IsNullOrWhiteSpace(otherTypeDescription))
            errors.Add("A description is required for entity type Other.");
        // The only email check is for an '@' somewhere in the text, so "a@" passes.
        if (!string.IsNullOrWhiteSpace(contactEmail) && !contactEmail.Contains('@')) errors.Add("Contact email is not valid.");
        return errors;
    }

    public static List<string> Location(string? locationName, LocationType locationType, string? posCode)
    {
        var errors = new List<string>();
        if (string.IsNullOrWhiteSpace(locationName)) errors.Add("Location name is required.");
        if (!Enum.IsDefined(locationType)) errors.Add("Location type is not valid.");
        // The POS code is optional but must be exactly two digits once given: "11" passes and "1"
        // fails.
        if (!string.IsNullOrWhiteSpace(posCode) && !HasDigits(posCode, 2)) errors.Add("POS code must have 2 digits.");
        return errors;
    }

    public static List<string> Provider(string? providerName, string? npi, string? ssn, ProviderCredential credential, Specialty? specialty)
    {
        var errors = new List<string>();
        if (string.IsNullOrWhiteSpace(providerName)) errors.Add("Provider name is required.");
        // Unlike the entity's group NPI, a provider's NPI is required, so a blank value fails
        // here.
        if (!HasDigits(npi, 10)) errors.Add("NPI must have 10 digits.");
        if (!string.IsNullOrWhiteSpace(ssn) && !HasDigits(ssn, 9)) errors.Add("SSN must have 9 digits.");
        if (!Enum.IsDefined(credential)) errors.Add("Credential is not valid.");
        if (specialty.HasValue && !Enum.IsDefined(specialty.Value)) errors.Add("Primary specialty is not valid.");
        return errors;
    }

    public static List<string> Facility(string? name, string? facilityType, string? addressLine1, string? zipCode, string? posCode)
    {
        var errors = new List<string>();
        if (string.IsNullOrWhiteSpace(name)) errors.Add("Facility name is required.");
        if (string.IsNullOrWhiteSpace(facilityType)) errors.Add("Facility type is required.");
        if (string.IsNullOrWhiteSpace(addressLine1)) errors.Add("Address line 1 is required.");
        // Five or nine digits are accepted after dashes are removed, so "12345-6789" counts as
        // nine digits and passes.
        if (!HasDigits(zipCode, 5, 9)) errors.Add("Zip code must have 5 or 9 digits.");
        if (!string.IsNullOrWhiteSpace(posCode) && !HasDigits(posCode, 2)) errors.Add("POS code must have 2 digits.");
        return errors;
    }

    /// <summary>
    /// Each message becomes a ValidationError with only ErrorMessage set. The update handler uses
    /// this to turn a rule list into Result.Invalid.
    /// </summary>
    public static List<Ardalis.Result.ValidationError> ToValidationErrors(this IEnumerable<string> errors) =>
        errors.Select(e => new Ardalis.Result.ValidationError { ErrorMessage = e }).ToList();

    /// <summary>Reads an enum cell by name or number; false when blank or unknown.</summary>
    public static bool TryEnum<TEnum>(string cell, out TEnum value) where TEnum : struct, Enum =>
        Enum.TryParse(cell.Replace(" ", string.Empty), true, out value) && Enum.IsDefined(value);

    /// <summary>Reads a Yes/No (true/false, 1/0) cell; blank is true.</summary>
    public static bool? ParseActive(string cell) => cell.Trim().ToLowerInvariant() switch
    {
        "" or "yes" or "y" or "true" or "1" or "active" => true,
        "no" or "n" or "false" or "0" or "inactive" => false,
        _ => null
    };
}
