/*
 * Serves the UserStatus enum's values as value-label pairs, built by LookupValues when the handler
 * is constructed and returned by ValueListHandler.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetUserStatusesLookup;

public record GetUserStatusesLookupQuery : IRequest<List<ValueLabelDto>>;

public class GetUserStatusesLookupQueryHandler() : ValueListHandler<GetUserStatusesLookupQuery>(LookupValues.Of<UserStatus>());
