using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityProviders.Commands.LinkEntityProviders;

/// <summary>Links active providers to an entity; the value is the number of links made.</summary>
public record LinkEntityProvidersCommand(Guid EntityId, Guid[] EntityProviderIds) : IRequest<Result<int>>;
