/*
 * Declares immutable positional records that carry facility data for creating and updating
 * facilities.
 */
namespace MeldaLix.Api.Controllers;

/// <summary>
/// Callers may omit IsActive, which defaults to true, and OrganizationId, which defaults to null.
/// </summary>
public record CreateFacilityRequest(
    string Name,
    string FacilityType,
    string AddressLine1,
    string AddressLine2,
    string ZipCode,
    Guid EntityId,
    string PosCode,
    bool IsActive = true,
    Guid? OrganizationId = null);

/// <summary>
/// Lacks OrganizationId, and IsActive has no default, so it must be supplied.
/// </summary>
public record UpdateFacilityRequest(
    string Name,
    string FacilityType,
    string AddressLine1,
    string AddressLine2,
    string ZipCode,
    Guid EntityId,
    string PosCode,
    bool IsActive);
