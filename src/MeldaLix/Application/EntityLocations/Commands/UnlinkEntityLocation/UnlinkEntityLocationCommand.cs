/*
 * Identifies the one entity-location link to remove.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityLocations.Commands.UnlinkEntityLocation;

public record UnlinkEntityLocationCommand(Guid EntityId, Guid LocationId) : IRequest<Result>;
