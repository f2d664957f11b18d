/*
 * Sends one e-mail with a subject and body to a single address.
 */
namespace MeldaLix.Application.Common.Interfaces;

public interface IEmailSender
{
    Task SendAsync(string to, string subject, string body, CancellationToken cancellationToken = default);
}
