/*
 * Request to create a facility under an entity; unlike most requests here, the organization id
 * comes in the request.
 */
using Ardalis.Result;
using MediatR;

namespace MeldaLix.Application.Facilities.Commands.CreateFacility;

public record CreateFacilityCommand(
    Guid OrganizationId,
    string Name,
    string FacilityType,
    string AddressLine1,
    string? AddressLine2,
    string ZipCode,
    Guid EntityId,
    string? PosCode,
    bool IsActive) : IRequest<Result<Guid>>;
