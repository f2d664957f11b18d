/*
 * Defines the request body for creating a role as an immutable positional record.
 */
using MeldaLix.Application.Common.Models;
using MeldaLix.Infrastructure.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

/// <summary>
/// Only Name must be supplied; Description and OrganizationId default to null when left out.
/// </summary>
public record CreateRoleRequest(string Name, string? Description = null, Guid? OrganizationId = null);
