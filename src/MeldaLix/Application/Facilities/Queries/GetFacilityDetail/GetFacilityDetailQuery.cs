/*
 * Asks for one facility's detail by Id, wrapped in a Result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Facilities.Queries.GetFacilityDetail;

public record GetFacilityDetailQuery(Guid Id) : IRequest<Result<FacilityDetailDto>>;
