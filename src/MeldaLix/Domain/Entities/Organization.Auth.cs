namespace MeldaLix.Domain.Entities;

/// <summary>Security settings of an organization (InactivityTimeoutMinutes is in the main file).</summary>
public partial class Organization
{
    public bool MfaRequiredForAllUsers { get; set; }
    public string MfaFrequency { get; set; } = "OnceEvery24Hours";
    public bool DailySessionResetEnabled { get; set; }
}
