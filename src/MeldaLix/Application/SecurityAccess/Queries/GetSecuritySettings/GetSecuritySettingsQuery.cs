/*
 * Reads one organization's four security settings straight into SecuritySettingsDto inside the
 * database projection. It returns NotFound when no organization has the given id.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.SecurityAccess.Queries.GetSecuritySettings;

public record GetSecuritySettingsQuery(Guid OrganizationId) : IRequest<Result<SecuritySettingsDto>>;

public class GetSecuritySettingsQueryHandler(IApplicationDbContext db) : IRequestHandler<GetSecuritySettingsQuery, Result<SecuritySettingsDto>>
{
    public async Task<Result<SecuritySettingsDto>> Handle(GetSecuritySettingsQuery request, CancellationToken ct)
    {
        var settings = await db.Organizations.Where(o => o.Id == request.OrganizationId)
            .Select(o => new SecuritySettingsDto(o.MfaRequiredForAllUsers, o.MfaFrequency, o.InactivityTimeoutMinutes, o.DailySessionResetEnabled))
            .FirstOrDefaultAsync(ct);
        // The NotFound branch needs the explicit Result<SecuritySettingsDto> type, while the DTO
        // branch converts implicitly to a successful result.
        return settings is null ? Result<SecuritySettingsDto>.NotFound() : settings;
    }
}
