/*
 * Immutable request records carrying a role's full permission list for an update.
 */
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

public record UpdateRolePermissionsRequest(List<PermissionItemRequest> Permissions);

/// <summary>
/// Each entry pairs a module id with four independent action flags and a visibility string.
/// </summary>
public record PermissionItemRequest(
    Guid ModuleId,
    bool CanView,
    bool CanCreate,
    bool CanUpdate,
    bool CanDelete,
    string VisibilityLevel
);
