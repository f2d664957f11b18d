/*
 * Asks to delete one entity by id, answering with a plain result.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Entities.Commands.DeleteEntity;

public record DeleteEntityCommand(Guid Id) : IRequest<Result>;
