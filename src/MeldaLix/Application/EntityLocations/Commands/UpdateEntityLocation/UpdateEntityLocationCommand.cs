/*
 * Carries a location's new field values and the full set of entity ids it should be linked to.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityLocations.Commands.UpdateEntityLocation;

public record UpdateEntityLocationCommand(
    Guid Id,
    Guid[] EntityIds,
    string LocationName,
    LocationType LocationType,
    string? PosCode,
    string? PhysicalAddress,
    bool IsActive) : IRequest<Result>;
