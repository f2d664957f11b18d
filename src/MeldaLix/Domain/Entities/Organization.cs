/*
 * Core organization record: its name and its inactivity timeout in minutes.
 */
using MeldaLix.Domain.Common;

namespace MeldaLix.Domain.Entities;

public partial class Organization : BaseAuditableEntity
{
    public string Name { get; set; } = string.Empty;
    public int InactivityTimeoutMinutes { get; set; }
}
