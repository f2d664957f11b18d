/*
 * Updates an ICD code. The command adds the target Id to the shared ICD fields and passes both to
 * the generic code-set update handler, built with the database context and current-organization
 * provider.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.IcdCodes.Commands.UpdateIcdCode;

public record UpdateIcdCodeCommand : IcdCodeFields, IRequest, ICodeSetItemRequest
{
    public Guid Id { get; init; }
}

public class UpdateIcdCodeCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : UpdateCodeSetHandler<UpdateIcdCodeCommand, IcdCode>(db, currentOrg);
