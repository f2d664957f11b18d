/*
 * Immutable request record pairing a payer contact e-mail address with a label that may be null.
 */
using Microsoft.AspNetCore.Mvc;

namespace MeldaLix.Api.Controllers;

public record PayerEmailRequest(string EmailAddress, string? Label);
