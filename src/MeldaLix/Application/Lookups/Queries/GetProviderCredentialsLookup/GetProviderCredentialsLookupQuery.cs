/*
 * Lists every ProviderCredential enum value paired with its member name as the code, built in
 * memory without touching the database.
 */
using MeldaLix.Domain.Enums;
using MediatR;

namespace MeldaLix.Application.Lookups.Queries.GetProviderCredentialsLookup;

public record ProviderCredentialLookupDto(ProviderCredential Value, string Code);

public record GetProviderCredentialsLookupQuery : IRequest<List<ProviderCredentialLookupDto>>;

public class GetProviderCredentialsLookupQueryHandler : IRequestHandler<GetProviderCredentialsLookupQuery, List<ProviderCredentialLookupDto>>
{
    /// <summary>
    /// Enum.GetValues yields the members in the order of their underlying values. Nothing is
    /// awaited, so the list is wrapped with Task.FromResult.
    /// </summary>
    public Task<List<ProviderCredentialLookupDto>> Handle(GetProviderCredentialsLookupQuery request, CancellationToken ct) =>
        Task.FromResult(Enum.GetValues<ProviderCredential>().Select(c => new ProviderCredentialLookupDto(c, c.ToString())).ToList());
}
