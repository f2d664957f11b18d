/*
 * Serves the entries of RolePermission.VisibilityLevels as value-label pairs, so this list changes
 * whenever that domain list does.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetVisibilityLevelsLookup;

public record GetVisibilityLevelsLookupQuery : IRequest<List<ValueLabelDto>>;

public class GetVisibilityLevelsLookupQueryHandler() : ValueListHandler<GetVisibilityLevelsLookupQuery>(LookupValues.Of(Domain.Entities.RolePermission.VisibilityLevels));
