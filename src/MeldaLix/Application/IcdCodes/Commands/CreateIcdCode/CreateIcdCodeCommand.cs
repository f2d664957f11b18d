/*
 * Creates an ICD code by combining the shared ICD field set with the generic code-set create
 * handler, which answers the request with a Guid.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.IcdCodes.Commands.CreateIcdCode;

public record CreateIcdCodeCommand : IcdCodeFields, IRequest<Guid>;

public class CreateIcdCodeCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : CreateCodeSetHandler<CreateIcdCodeCommand, IcdCode>(db, currentOrg);
