/*
 * Deletes a CPT/HCPCS code by id. The command marks itself as a single-item request, and the empty
 * handler inherits all its work from DeleteCodeSetHandler.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.CptHcpcsCodes.Commands.DeleteCptHcpcsCode;

public record DeleteCptHcpcsCodeCommand(Guid Id) : IRequest, ICodeSetItemRequest;

public class DeleteCptHcpcsCodeCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : DeleteCodeSetHandler<DeleteCptHcpcsCodeCommand, CptHcpcsCode>(db, currentOrg);
