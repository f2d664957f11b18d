/*
 * Carries one facility's full detail, including its organization, the linked entity's legal name
 * and the last update time; its strings start empty, while AddressLine2, PosCode and UpdatedAt may
 * be null.
 */
namespace MeldaLix.Application.Facilities.Queries.GetFacilityDetail;

public class FacilityDetailDto
{
    public Guid Id { get; set; }
    public Guid OrganizationId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string FacilityType { get; set; } = string.Empty;
    public string AddressLine1 { get; set; } = string.Empty;
    public string? AddressLine2 { get; set; }
    public string ZipCode { get; set; } = string.Empty;
    public Guid EntityId { get; set; }
    public string EntityName { get; set; } = string.Empty;
    public string? PosCode { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
}
