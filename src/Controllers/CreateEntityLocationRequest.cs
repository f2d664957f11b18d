/*
 * Declares an immutable positional record holding the inputs for creating a location.
 */
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// EntityIds is an array, so one request can name several entities; IsActive is the only parameter
/// with a default.
/// </summary>
public record CreateEntityLocationRequest(
    Guid[] EntityIds,
    string LocationName,
    LocationType LocationType,
    string PhysicalAddress,
    string PosCode,
    bool IsActive = true);
