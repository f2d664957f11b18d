/*
 * Request to create a provider linked to the given entity ids; a successful result carries the new
 * provider's id.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.EntityProviders.Commands.CreateEntityProvider;

public record CreateEntityProviderCommand(
    Guid[] EntityIds,
    string ProviderName,
    string Npi,
    string? Ssn,
    ProviderCredential Credential,
    Specialty? PrimarySpecialty,
    bool IsActive) : IRequest<Result<Guid>>;
