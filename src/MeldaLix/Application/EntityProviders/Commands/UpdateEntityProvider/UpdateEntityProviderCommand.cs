/*
 * Request to update a provider's fields and replace its entity links with EntityIds; the result
 * carries no value.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityProviders.Commands.UpdateEntityProvider;

public record UpdateEntityProviderCommand(
    Guid Id,
    Guid[] EntityIds,
    string ProviderName,
    string Npi,
    string? Ssn,
    ProviderCredential Credential,
    Specialty? PrimarySpecialty,
    bool IsActive) : IRequest<Result>;
