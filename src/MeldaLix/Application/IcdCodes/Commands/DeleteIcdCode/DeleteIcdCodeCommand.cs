/*
 * Deletes an ICD code by Id. The command carries only that Id, and the generic code-set delete
 * handler, built with the database context and current-organization provider, does the work.
 */
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Application.IcdCodes.Commands.DeleteIcdCode;

public record DeleteIcdCodeCommand(Guid Id) : IRequest, ICodeSetItemRequest;

public class DeleteIcdCodeCommandHandler(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : DeleteCodeSetHandler<DeleteIcdCodeCommand, IcdCode>(db, currentOrg);
