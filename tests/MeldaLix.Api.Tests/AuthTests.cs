/*
 * Exercises the account endpoints over real HTTP through the shared factory: registering,
 * verifying, signing in, refreshing, logging out and changing or resetting a password.
 * Verification and reset tokens are read back from the .eml files the app writes to the factory's
 * mail pickup folder. Each test registers a fresh random address, so runs against the shared
 * database do not clash, and each checks the HTTP status the API maps to a given mistake.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.RegularExpressions;

namespace MeldaLix.Api.Tests;

[Collection(ApiCollection.Name)]
public class AuthTests(ApiFactory factory)
{
    private const string Password = "Secret-pass1";

    /// <summary>The last token of the given kind mailed to the address.</summary>
    private string MailedToken(string email, string kind)
    {
        var mail = Directory.GetFiles(factory.MailFolder, "*.eml").Select(File.ReadAllText)
            .Where(m => m.Contains(email) && m.Contains(kind + ":")).Last();
        return Regex.Match(mail, kind + @": ([0-9A-F]+)").Groups[1].Value;
    }

    /// <summary>
    /// Full path to a usable session: register, verify with the mailed token, then authenticate and
    /// put the returned access token in the client's Bearer header.
    /// </summary>
    private async Task<HttpClient> RegisterAndSignInAsync(string email)
    {
        var client = factory.CreateClient();
        var register = await client.PostAsJsonAsync("api/Auth/register",
            new { email, password = Password, firstName = "Ann", lastName = "Lee", organizationName = "Clinic " + email });
        Assert.Equal(HttpStatusCode.OK, register.StatusCode);
        var verify = await client.PostAsJsonAsync("api/Auth/verify-account", new { token = MailedToken(email, "Verification token") });
        Assert.Equal(HttpStatusCode.OK, verify.StatusCode);

        var signIn = await client.PostAsJsonAsync("api/Auth/authenticate", new { email, password = Password });
        Assert.Equal(HttpStatusCode.OK, signIn.StatusCode);
        var data = await ApiFactory.DataAsync(signIn);
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", data.GetProperty("accessToken").GetString());
        return client;
    }

    private static string NewEmail() => $"{Guid.NewGuid():N}@auth.test";

    [Fact]
    public async Task Register_verify_authenticate_then_an_authorized_call_passes_and_refresh_and_logout_work()
    {
        var email = NewEmail();
        var client = await RegisterAndSignInAsync(email);
        // A second sign-in gives its own refresh token, separate from the one the client already
        // holds.
        var signIn = await ApiFactory.DataAsync(await client.PostAsJsonAsync("api/Auth/authenticate", new { email, password = Password }));

        // A fresh client with no Bearer header shows that refreshing needs only the token in the
        // body.
        var refreshed = await factory.CreateClient().PostAsJsonAsync("api/Auth/refresh-token", new { refreshToken = signIn.GetProperty("refreshToken").GetString() });
        Assert.Equal(HttpStatusCode.OK, refreshed.StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("api/Auth/logout", null)).StatusCode);
        // After logout, even the token issued by the earlier refresh is rejected with 401.
        var reused = await client.PostAsJsonAsync("api/Auth/refresh-token", new { refreshToken = (await ApiFactory.DataAsync(refreshed)).GetProperty("refreshToken").GetString() });
        Assert.Equal(HttpStatusCode.Unauthorized, reused.StatusCode);

        Assert.Equal(HttpStatusCode.Unauthorized, (await factory.CreateClient().PostAsync("api/Auth/logout", null)).StatusCode);
    }

    [Fact]
    public async Task Cookie_login_sets_tokens_that_refresh_and_change_password_accept()
    {
        var email = NewEmail();
        // The returned client is discarded; the call only registers and verifies the account.
        await RegisterAndSignInAsync(email);
        // An https base address lets the client's cookie handling send cookies marked Secure;
        // login, refresh and change-password then rely on cookies alone, with no Bearer header.
        var client = factory.CreateClient(new() { BaseAddress = new Uri("https://localhost") });

        var login = await client.PostAsJsonAsync("api/Auth/login", new { email, password = Password });
        Assert.Equal(HttpStatusCode.OK, login.StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("api/Auth/refresh", null)).StatusCode);

        var change = await client.PatchAsJsonAsync("api/Auth/change-password", new { currentPassword = Password, newPassword = "Another-pass2" });
        Assert.Equal(HttpStatusCode.OK, change.StatusCode);
        var oldPassword = await client.PostAsJsonAsync("api/Auth/authenticate", new { email, password = Password });
        // Once changed, the old password fails with 401.
        Assert.Equal(HttpStatusCode.Unauthorized, oldPassword.StatusCode);
    }

    [Fact]
    public async Task Sign_in_mistakes_get_the_mapped_status()
    {
        var email = NewEmail();
        var client = factory.CreateClient();
        // Registering without an organization name; its status is not checked, but the account
        // stays unverified until the token is used below.
        await client.PostAsJsonAsync("api/Auth/register", new { email, password = Password, firstName = "A", lastName = "B" });
        // An unverified account answers 403, a repeated address 409, an unknown verification token
        // 404.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.PostAsJsonAsync("api/Auth/authenticate", new { email, password = Password })).StatusCode);
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync("api/Auth/register", new { email, password = Password, firstName = "A", lastName = "B" })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("api/Auth/verify-account", new { token = "00" })).StatusCode);
        await client.PostAsJsonAsync("api/Auth/verify-account", new { token = MailedToken(email, "Verification token") });

        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsJsonAsync("api/Auth/authenticate", new { email, password = "wrong-password" })).StatusCode);
        // A wrong password gives 401, while an empty email fails validation with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/Auth/authenticate", new { email = "", password = Password })).StatusCode);
    }

    [Fact]
    public async Task Forgot_password_mails_a_token_that_resets_the_password_and_resend_after_verification_conflicts()
    {
        var email = NewEmail();
        var client = await RegisterAndSignInAsync(email);
        // Asking to resend verification for an already verified account answers 409.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync("api/Auth/resend-account-verification-email", new { email })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("api/Auth/forgot-password", new { email })).StatusCode);

        var reset = new { email, resetToken = MailedToken(email, "Reset token"), newPassword = "Fresh-pass3", confirmPassword = "Fresh-pass3" };
        // The with expression copies the anonymous object with only the token swapped; an unknown
        // reset token gives 400 here, not the 404 of verify-account.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/Auth/reset-password", reset with { resetToken = "00" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("api/Auth/reset-password", reset)).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("api/Auth/authenticate", new { email, password = "Fresh-pass3" })).StatusCode);
    }
}
