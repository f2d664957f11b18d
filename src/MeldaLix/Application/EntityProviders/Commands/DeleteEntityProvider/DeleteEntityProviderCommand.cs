/*
 * Request to delete the provider with this id in the current organization.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityProviders.Commands.DeleteEntityProvider;

public record DeleteEntityProviderCommand(Guid Id) : IRequest<Result>;
