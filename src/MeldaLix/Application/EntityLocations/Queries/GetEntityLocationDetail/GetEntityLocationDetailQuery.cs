/*
 * Requests one location's detail by its id.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.EntityLocations.Queries.GetEntityLocationDetail;

public record GetEntityLocationDetailQuery(Guid Id) : IRequest<Result<EntityLocationDetailDto>>;
