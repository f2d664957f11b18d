/*
 * The values of a new entity, including its organization, which the caller supplies; the handler
 * does not read the current organization.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.Entities.Commands.CreateEntity;

public record CreateEntityCommand(
    string LegalName,
    string? Dba,
    string? GroupNpi,
    string TaxId,
    EntityType Type,
    List<Specialty> Specialties,
    string? StateLicensedFacilityType,
    string? OtherTypeDescription,
    Guid OrganizationId,
    EntityStatus Status,
    string? ContactName,
    string? ContactRole,
    string? ContactEmail,
    string? ContactPhone) : IRequest<Result<Guid>>;
