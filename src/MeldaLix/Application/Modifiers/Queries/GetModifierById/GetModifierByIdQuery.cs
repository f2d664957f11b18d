/*
 * Fetches one modifier by id as a ModifierDto through the shared GetCodeSetByIdHandler, which also
 * receives the database and the current organization.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Modifiers.Queries.GetModifiers;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.Modifiers.Queries.GetModifierById;

public record GetModifierByIdQuery(Guid Id) : IRequest<ModifierDto>, ICodeSetItemRequest;

public class GetModifierByIdQueryHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : GetCodeSetByIdHandler<GetModifierByIdQuery, Modifier, ModifierDto>(db, currentOrg);
