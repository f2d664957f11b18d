/*
 * Deletes an NDC code by id through the shared DeleteCodeSetHandler, with ICodeSetItemRequest
 * exposing the Id to that generic handler.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.NdcCodes.Commands.DeleteNdcCode;

public record DeleteNdcCodeCommand(Guid Id) : IRequest, ICodeSetItemRequest;

public class DeleteNdcCodeCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : DeleteCodeSetHandler<DeleteNdcCodeCommand, NdcCode>(db, currentOrg);
