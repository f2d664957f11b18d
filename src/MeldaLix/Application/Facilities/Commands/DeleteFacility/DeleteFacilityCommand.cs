/*
 * Request to delete the facility with this id in the current organization.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Facilities.Commands.DeleteFacility;

public record DeleteFacilityCommand(Guid Id) : IRequest<Result>;
