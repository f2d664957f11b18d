using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityLocations.Commands.LinkEntityLocations;

/// <summary>Links locations to an entity; the value is the number of links made.</summary>
public record LinkEntityLocationsCommand(Guid EntityId, Guid[] EntityLocationIds) : IRequest<Result<int>>;
