/*
 * Request for one provider's detail by id, within the current organization.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityProviders.Queries.GetEntityProviderDetail;

public record GetEntityProviderDetailQuery(Guid Id) : IRequest<Result<EntityProviderDetailDto>>;
