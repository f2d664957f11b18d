using System.Security.Cryptography;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Domain.Entities;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Configuration;

namespace MeldaLix.Application.Users;

/// <summary>Password hashing and the single-use password mails of the users area.</summary>
public static class UserAccounts
{
    public const int MinPasswordLength = 8;
    private static readonly PasswordHasher<User> Hasher = new();

    public static void SetPassword(User user, string password)
    {
        user.PasswordHash = Hasher.HashPassword(user, password);
        user.PasswordSetupToken = null;
        user.PasswordSetupTokenExpiresAt = null;
    }

    /// <summary>The error of a new password pair, or null when it may be set.</summary>
    public static string? CheckNewPassword(string? password, string? confirm) =>
        string.IsNullOrEmpty(password) || password.Length < MinPasswordLength ? $"Password must be at least {MinPasswordLength} characters."
        : password != confirm ? "Passwords do not match."
        : null;

    /// <summary>Gives the user a new token and mails the link that sets a password with it.</summary>
    public static Task SendPasswordLinkAsync(User user, bool reset, IEmailSender email, IConfiguration configuration, CancellationToken ct)
    {
        user.PasswordSetupToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
        user.PasswordSetupTokenExpiresAt = DateTime.UtcNow.AddHours(48);
        var baseUrl = (configuration["App:FrontendUrl"] ?? "http://localhost:3000").TrimEnd('/');
        var link = $"{baseUrl}/{(reset ? "reset-password" : "set-password")}?token={user.PasswordSetupToken}&email={Uri.EscapeDataString(user.Email)}";
        return reset
            ? email.SendAsync(user.Email, "Reset your MeldaLix password", $"Your reset token: {user.PasswordSetupToken}\nReset your password here: {link}", ct)
            : email.SendAsync(user.Email, "Set your MeldaLix password", $"An account was created for you ({user.UserName}).\nSet your password here: {link}", ct);
    }
}
