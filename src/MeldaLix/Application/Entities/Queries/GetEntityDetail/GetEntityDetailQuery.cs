/*
 * Asks for one entity by Id. The handler supplies the organization from the current context.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Entities.Queries.GetEntityDetail;

public record GetEntityDetailQuery(Guid Id) : IRequest<Result<EntityDetailDto>>;
