/*
 * Sends one plain-text message per call, taking the sender, host and port from configuration, with
 * a localhost sender and server on port 25 as defaults.
 */
using System.Net.Mail;
using MeldaLix.Application.Common.Interfaces;
using Microsoft.Extensions.Configuration;

namespace MeldaLix.Infrastructure.Services;

/// <summary>
/// Sends mail through SmtpClient with the Mail settings; where Mail:PickupDirectory is set, each
/// message is written there as an .eml file instead.
/// </summary>
public class SmtpEmailSender : IEmailSender
{
    private readonly IConfiguration _configuration;

    public SmtpEmailSender(IConfiguration configuration)
    {
        _configuration = configuration;
    }

    public async Task SendAsync(string to, string subject, string body, CancellationToken cancellationToken = default)
    {
        using var message = new MailMessage(_configuration["Mail:From"] ?? "no-reply@localhost", to, subject, body);
        // A missing or non-numeric Mail:Port falls back to 25.
        using var client = new SmtpClient(_configuration["Mail:Host"] ?? "localhost", int.TryParse(_configuration["Mail:Port"], out var port) ? port : 25);

        var pickup = _configuration["Mail:PickupDirectory"];
        if (!string.IsNullOrWhiteSpace(pickup))
        {
            // The folder is made absolute and created first, because pickup delivery needs an
            // existing, rooted directory.
            var folder = Path.GetFullPath(pickup);
            Directory.CreateDirectory(folder);
            client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
            client.PickupDirectoryLocation = folder;
        }

        await client.SendMailAsync(message, cancellationToken);
    }
}
