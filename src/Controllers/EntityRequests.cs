/*
 * Declares the immutable positional records that bind an entity create or update; both list the
 * same fields in the same order, with defaulted parameters at the end.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using MeldaLix.Application.Entities.Commands.CreateEntity;
using MeldaLix.Application.Entities.Commands.DeleteEntity;
using MeldaLix.Application.Entities.Commands.UpdateEntity;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Status is nullable with a null default, so a create may leave it out; C# requires defaulted
/// parameters to follow the required ones.
/// </summary>
public record CreateEntityRequest(
    string LegalName,
    string? Dba,
    string? GroupNpi,
    string TaxId,
    EntityType Type,
    List<Specialty> Specialties,
    string? StateLicensedFacilityType,
    string? OtherTypeDescription,
    EntityStatus? Status = null,
    string? ContactName = null,
    string? ContactRole = null,
    string? ContactEmail = null,
    string? ContactPhone = null
);

/// <summary>
/// Status has no default here, so every update must supply it.
/// </summary>
public record UpdateEntityRequest(
    string LegalName,
    string? Dba,
    string? GroupNpi,
    string TaxId,
    EntityType Type,
    List<Specialty> Specialties,
    string? StateLicensedFacilityType,
    string? OtherTypeDescription,
    EntityStatus Status,
    string? ContactName = null,
    string? ContactRole = null,
    string? ContactEmail = null,
    string? ContactPhone = null
);
