/*
 * Assigns a CPT/HCPCS code to a named procedure group. The unique index keeps each code once per
 * group within an organization, but one code may belong to several groups.
 */
using MeldaLix.Domain.Common;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Domain.Entities;

[Index(nameof(OrganizationId), nameof(GroupCode), nameof(CptHcpcsCode), IsUnique = true)]
public class ProcedureGroupingRule : CodeSetEntity
{
    public string GroupCode { get; set; } = string.Empty;
    public string GroupName { get; set; } = string.Empty;
    public string CptHcpcsCode { get; set; } = string.Empty;
    public string? Description { get; set; }
}
