/*
 * Validates and stores an organization's MFA and session settings. All validation errors are
 * collected before any database read, so one response can report both a bad frequency and a bad
 * timeout. Only then is the organization loaded and its four settings overwritten.
 */
using Ardalis.Result;
using MeldaLix.Application.Common.Interfaces;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.SecurityAccess.Commands.UpdateSecuritySettings;

public record UpdateSecuritySettingsCommand(Guid OrganizationId, bool MfaRequiredForAllUsers, string MfaFrequency,
    int InactivityTimeoutMinutes, bool DailySessionResetEnabled) : IRequest<Result>;

/// <summary>MfaFrequency is EveryLogin or OnceEvery24Hours (what sign-in reads); the timeout drives InactivityMiddleware.</summary>
public class UpdateSecuritySettingsCommandHandler(IApplicationDbContext db) : IRequestHandler<UpdateSecuritySettingsCommand, Result>
{
    /// <summary>
    /// These are the canonical spellings that get stored. The match below trims the input and
    /// ignores case, so " everylogin " is saved as EveryLogin.
    /// </summary>
    private static readonly string[] Frequencies = ["EveryLogin", "OnceEvery24Hours"];

    public async Task<Result> Handle(UpdateSecuritySettingsCommand request, CancellationToken ct)
    {
        var errors = new List<ValidationError>();
        // A null MfaFrequency stays null after the null-conditional Trim and matches no entry, so
        // it fails validation.
        var frequency = Frequencies.FirstOrDefault(f => string.Equals(f, request.MfaFrequency?.Trim(), StringComparison.OrdinalIgnoreCase));
        if (frequency is null)
            errors.Add(new ValidationError("MfaFrequency", "MfaFrequency must be EveryLogin or OnceEvery24Hours."));
        // The bounds are inclusive: 0 and 1440 are accepted, while -1 and 1441 are not.
        if (request.InactivityTimeoutMinutes is < 0 or > 1440)
            errors.Add(new ValidationError("InactivityTimeoutMinutes", "The inactivity timeout must be between 0 (none) and 1440 minutes."));
        if (errors.Count > 0)
            return Result.Invalid(errors);

        var organization = await db.Organizations.FirstOrDefaultAsync(o => o.Id == request.OrganizationId, ct);
        if (organization is null)
            return Result.NotFound();
        organization.MfaRequiredForAllUsers = request.MfaRequiredForAllUsers;
        // frequency cannot be null here, because a null frequency already returned Invalid above.
        organization.MfaFrequency = frequency!;
        organization.InactivityTimeoutMinutes = request.InactivityTimeoutMinutes;
        organization.DailySessionResetEnabled = request.DailySessionResetEnabled;
        await db.SaveChangesAsync(ct);
        return Result.Success();
    }
}
