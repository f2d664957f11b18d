/*
 * Creates an NDC code: the command is just NdcCodeFields, handed to the shared
 * CreateCodeSetHandler, which answers with a Guid.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.NdcCodes.Commands.CreateNdcCode;

public record CreateNdcCodeCommand : NdcCodeFields, IRequest<Guid>;

public class CreateNdcCodeCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : CreateCodeSetHandler<CreateNdcCodeCommand, NdcCode>(db, currentOrg);
