/*
 * Request to change all editable fields of a facility, including which entity it belongs to.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Facilities.Commands.UpdateFacility;

public record UpdateFacilityCommand(
    Guid Id,
    string Name,
    string FacilityType,
    string AddressLine1,
    string? AddressLine2,
    string ZipCode,
    Guid EntityId,
    string? PosCode,
    bool IsActive) : IRequest<Result>;
