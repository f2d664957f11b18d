/*
 * Binds the add-on code fields to the generic code-set create handler, which returns the new
 * record's Guid.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.AddOnCodes.Commands.CreateAddOnCode;

public record CreateAddOnCodeCommand : AddOnCodeFields, IRequest<Guid>;

public class CreateAddOnCodeCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : CreateCodeSetHandler<CreateAddOnCodeCommand, AddOnCode>(db, currentOrg);
