/*
 * Adds nullable profile fields to Organization: a primary administrator user id, time zone and
 * display formats, company contact and address details, and the administrator's name and contact.
 */
namespace MeldaLix.Domain.Entities;

/// <summary>Organization profile fields edited through api/Organizations/current.</summary>
public partial class Organization
{
    /// <summary>
    /// This is a bare id with no navigation property, so nothing here links it to a User row.
    /// </summary>
    public Guid? PrimaryAdministratorUserId { get; set; }
    public string? DefaultTimeZone { get; set; }
    public string? SystemDateFormat { get; set; }
    public string? SystemTimeFormat { get; set; }
    public string? LogoUrl { get; set; }
    public string? Industry { get; set; }
    public string? NumberOfEmployees { get; set; }
    public string? PhoneNumber { get; set; }
    public string? PrimaryAddress { get; set; }
    public string? City { get; set; }
    public string? State { get; set; }
    public string? ZipCode { get; set; }
    public string? Country { get; set; }
    public string? CompanyOverviewWebsite { get; set; }
    /// <summary>
    /// These administrator fields are separate copied text, and nothing here keeps them in step
    /// with PrimaryAdministratorUserId.
    /// </summary>
    public string? AdminFirstName { get; set; }
    public string? AdminLastName { get; set; }
    public string? AdminJobTitle { get; set; }
    public string? AdminPhone { get; set; }
    public string? AdminEmail { get; set; }
}
