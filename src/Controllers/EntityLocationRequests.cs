/*
 * Two positional records with value equality and init-only properties, where only the string?
 * fields may hold null.
 */
using System;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers;

public record UpdateEntityLocationRequest(
    Guid[] EntityIds,
    string LocationName,
    LocationType LocationType,
    string? PhysicalAddress,
    string? PosCode,
    bool IsActive);

/// <summary>
/// Nothing here rejects an empty or null array, and no linked or unlinked flag is carried.
/// </summary>
public record LinkEntityLocationsRequest(Guid[] EntityLocationIds);
