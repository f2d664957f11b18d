/*
 * Request to delete the location with the given Id.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityLocations.Commands.DeleteEntityLocation;

public record DeleteEntityLocationCommand(Guid Id) : IRequest<Result>;
