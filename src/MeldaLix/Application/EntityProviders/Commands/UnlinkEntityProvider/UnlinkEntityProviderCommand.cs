/*
 * Request to remove the link between one entity and one provider.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityProviders.Commands.UnlinkEntityProvider;

public record UnlinkEntityProviderCommand(Guid EntityId, Guid ProviderId) : IRequest<Result>;
