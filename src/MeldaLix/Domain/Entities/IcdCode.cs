/*
 * Holds an ICD code with its description and billable flag. Version is part of the unique index,
 * so a code may appear once per version within an organization.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Domain.Entities;

[Index(nameof(OrganizationId), nameof(Code), nameof(Version), IsUnique = true)]
public class IcdCode : CodeSetEntity
{
    public string Code { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public bool IsBillable { get; set; }
}
