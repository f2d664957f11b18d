/*
 * Carries the data for creating one location and the ids of the entities it links to.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityLocations.Commands.CreateEntityLocation;

public record CreateEntityLocationCommand(
    Guid[] EntityIds,
    string LocationName,
    LocationType LocationType,
    string? PosCode,
    string? PhysicalAddress,
    bool IsActive) : IRequest<Result<Guid>>;
