/*
 * Integration tests for security settings, session expiry, admin MFA actions, email and
 * authenticator MFA, isolation between organizations, lookups, support requests and audit logs.
 * Clients come from ApiFactory in two forms: signed-in clients through CreateSignedInClientAsync,
 * and anonymous ones through CreateClient that sign in as created users with the shared Password.
 * WithDb lets tests change stored state, such as LastAccessAt, or read it back. MailedCode reads
 * the .eml files written to MailFolder to get emailed codes. Within a test the order of calls
 * matters: for example, MFA is enrolled and the settings saved before the password sign-in that
 * must then ask for a second factor.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using MeldaLix.Admin.Domain.Enums;
using OtpNet;

namespace MeldaLix.Api.Tests;

/// <summary>Security access, MFA at sign-in, the authenticator app, lookups, support requests and audit logs.</summary>
[Collection(ApiCollection.Name)]
public class SecurityTests(ApiFactory factory)
{
    /// <summary>
    /// Every user that CreateUserAsync makes gets this password, so a test can later sign in as
    /// that user.
    /// </summary>
    private const string Password = "Passw0rd!x";

    /// <summary>
    /// Awaits the call and requires exactly 200 OK, so it cannot wrap calls that answer 201
    /// Created.
    /// </summary>
    private static async Task<JsonElement> Data(Task<HttpResponseMessage> call)
    {
        var response = await call;
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await ApiFactory.DataAsync(response);
    }

    /// <summary>A user with a password in the client's organization.</summary>
    private static async Task<(Guid Id, string Email)> CreateUserAsync(HttpClient client)
    {
        // A Guid in "N" format is 32 hex characters, so the address is unique in the shared
        // database. The first six characters also build the userName.
        var email = $"{Guid.NewGuid():N}@sec.test";
        var response = await client.PostAsJsonAsync("api/Users", new { userName = "u" + email[..6], email, password = Password });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return ((await ApiFactory.DataAsync(response)).GetGuid(), email);
    }

    /// <summary>
    /// Reads every .eml file in MailFolder and keeps the last one, in Directory.GetFiles order,
    /// that mentions this address and "Verification code:". It then returns the six digits after
    /// that label. Last throws when no such mail exists, and a mail without six digits yields an
    /// empty string.
    /// </summary>
    private string MailedCode(string email) =>
        Regex.Match(Directory.GetFiles(factory.MailFolder, "*.eml").Select(File.ReadAllText)
            .Last(m => m.Contains(email) && m.Contains("Verification code:")), @"Verification code: (\d{6})").Groups[1].Value;

    /// <summary>
    /// When no body is given, an empty JSON object is sent, so action routes such as disable-mfa
    /// still receive {}.
    /// </summary>
    private static Task<HttpResponseMessage> Post(HttpClient client, string url, object? body = null) => client.PostAsJsonAsync(url, body ?? new { });

    [Fact]
    public async Task Security_settings_are_saved_and_the_inactivity_timeout_ends_idle_sessions()
    {
        var (client, _, callerId) = await factory.CreateSignedInClientAsync();
        var settings = new { mfaRequiredForAllUsers = false, mfaFrequency = "EveryLogin", inactivityTimeoutMinutes = 1440, dailySessionResetEnabled = true };
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("api/SecurityAccess/settings", settings)).StatusCode);
        var saved = await Data(client.GetAsync("api/SecurityAccess/settings"));
        Assert.Equal("EveryLogin", saved.GetProperty("mfaFrequency").GetString());
        Assert.Equal(1440, saved.GetProperty("inactivityTimeoutMinutes").GetInt32());
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync("api/SecurityAccess/settings", settings with { mfaFrequency = "Never", inactivityTimeoutMinutes = 0 })).StatusCode);

        // Sets the caller's LastAccessAt straight in the database to simulate idle time without
        // waiting. SaveChanges' result is returned only so the lambda yields a value for WithDb.
        void LastAccess(DateTime at) => factory.WithDb(db => { db.Users.Single(u => u.Id == callerId).LastAccessAt = at; return db.SaveChanges(); });
        LastAccess(DateTime.UtcNow.Date.AddSeconds(-1)); // yesterday, within the timeout: the daily reset ends the session
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/SecurityAccess/settings")).StatusCode);
        // After the 401, the same client works again once LastAccessAt is current. Expiry is
        // therefore judged from LastAccessAt on each request, and this must be done before the
        // next PUT can pass.
        LastAccess(DateTime.UtcNow);
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("api/SecurityAccess/settings", settings with { inactivityTimeoutMinutes = 5, dailySessionResetEnabled = false })).StatusCode);
        // Six idle minutes exceed the five-minute timeout with the daily reset off, so the timeout
        // alone ends the session.
        LastAccess(DateTime.UtcNow.AddMinutes(-6));
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/SecurityAccess/settings")).StatusCode);
        LastAccess(DateTime.UtcNow);
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("api/SecurityAccess/settings", settings with { inactivityTimeoutMinutes = 0 })).StatusCode);
        LastAccess(DateTime.UtcNow.Date.AddMinutes(-1)); // no timeout: the daily reset alone ends yesterday's session
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/SecurityAccess/settings")).StatusCode);
    }

    [Fact]
    public async Task Admin_mfa_actions_show_in_the_user_list_and_the_user_mfa_log()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        var (userId, email) = await CreateUserAsync(client);
        // A second user is created, so the organization has three users: the caller and these two.
        await CreateUserAsync(client);

        Assert.Equal(HttpStatusCode.OK, (await Post(client, $"api/SecurityAccess/users/{userId}/enable-mfa", new { reason = "policy" })).StatusCode);
        // reset-passkey answers with a 12-character passkey, and its reason is kept in the MFA
        // log.
        var passkey = await Data(Post(client, $"api/SecurityAccess/users/{userId}/reset-passkey", new { reason = "lost phone" }));
        Assert.Equal(12, passkey.GetProperty("passkey").GetString()!.Length);
        // Searching on the first eight characters of the unique address finds exactly this user's
        // row.
        var row = (await Data(client.GetAsync($"api/SecurityAccess/users?search={email[..8]}")))[0];
        Assert.True(row.GetProperty("mfaRequired").GetBoolean());
        Assert.True(row.GetProperty("hasResetPasskey").GetBoolean());
        Assert.Equal(3, (await Data(client.GetAsync("api/SecurityAccess/users"))).GetArrayLength());
        // Only the first user had MFA enabled, so the filter splits the three users into 1 and 2.
        Assert.Equal(1, (await Data(client.GetAsync("api/Users?filterMfaStatus=true"))).GetProperty("totalCount").GetInt32());
        Assert.Equal(2, (await Data(client.GetAsync("api/Users?filterMfaStatus=false"))).GetProperty("totalCount").GetInt32());

        Assert.Equal(HttpStatusCode.OK, (await Post(client, $"api/SecurityAccess/users/{userId}/disable-mfa")).StatusCode);
        var log = await Data(client.GetAsync($"api/SecurityAccess/users/{userId}/mfa-logs"));
        // The log lists the newest action first, so index 1 is the reset-passkey entry carrying
        // "lost phone".
        Assert.Equal(["AdminMfaDisabled", "ResetPasskeyGenerated", "AdminMfaEnabled"], log.EnumerateArray().Select(l => l.GetProperty("action").GetString()));
        Assert.Equal("lost phone", log[1].GetProperty("reason").GetString());
        Assert.Equal(HttpStatusCode.NotFound, (await Post(client, $"api/SecurityAccess/users/{Guid.NewGuid()}/enable-mfa")).StatusCode);
    }

    [Fact]
    public async Task Email_mfa_is_enrolled_and_sign_in_finishes_with_the_mailed_code_or_a_reset_passkey()
    {
        var (admin, _, _) = await factory.CreateSignedInClientAsync();
        var (userId, email) = await CreateUserAsync(admin);
        // The admin may not enroll email MFA for another user (403). Enrollment succeeds only with
        // the user's own token, obtained on the next lines.
        Assert.Equal(HttpStatusCode.Forbidden, (await Post(admin, "api/Auth/mfa/enroll-email", new { userId = userId.ToString() })).StatusCode);
        var user = factory.CreateClient();
        // MFA is not yet required, so password sign-in returns an access token directly, and it
        // becomes this client's bearer token.
        user.DefaultRequestHeaders.Authorization = new("Bearer", (await Data(Post(user, "api/Auth/authenticate", new { email, password = Password }))).GetProperty("accessToken").GetString());
        Assert.Equal(HttpStatusCode.OK, (await Post(user, "api/Auth/mfa/enroll-email", new { userId = userId.ToString() })).StatusCode);
        // A second enrollment of the same user answers 409 Conflict.
        Assert.Equal(HttpStatusCode.Conflict, (await Post(user, "api/Auth/mfa/enroll-email", new { userId = userId.ToString() })).StatusCode);
        // Saving EveryLogin after enrollment makes the next password sign-in stop at the MFA step.
        // The response is not checked.
        await admin.PutAsJsonAsync("api/SecurityAccess/settings", new { mfaRequiredForAllUsers = false, mfaFrequency = "EveryLogin", inactivityTimeoutMinutes = 30 });

        var anonymous = factory.CreateClient();
        var step = await Data(Post(anonymous, "api/Auth/authenticate", new { email, password = Password }));
        Assert.True(step.GetProperty("mfaRequired").GetBoolean());
        Assert.Equal(HttpStatusCode.OK, (await Post(anonymous, "api/Auth/mfa/send-email-otp", new { userId = userId.ToString() })).StatusCode);
        // "12345x" contains a letter and is rejected with 400 before the real mailed code is
        // tried.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(anonymous, "api/Auth/mfa/verify", new { userId = userId.ToString(), code = "12345x" })).StatusCode);
        // The code comes from the mail that send-email-otp just wrote to MailFolder, and verifying
        // it returns an access token.
        var tokens = await Data(Post(anonymous, "api/Auth/mfa/verify", new { userId = userId.ToString(), code = MailedCode(email) }));
        Assert.False(string.IsNullOrEmpty(tokens.GetProperty("accessToken").GetString()));

        var passkey = (await Data(Post(admin, $"api/SecurityAccess/users/{userId}/reset-passkey"))).GetProperty("passkey").GetString();
        // A new password sign-in opens a fresh MFA step, which the reset passkey then completes
        // instead of a mailed code.
        await Data(Post(anonymous, "api/Auth/authenticate", new { email, password = Password }));
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(anonymous, "api/Auth/mfa/verify-reset-passkey", new { userId = userId.ToString(), passkey = "WRONG" })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Post(anonymous, "api/Auth/mfa/verify-reset-passkey", new { userId = userId.ToString(), passkey })).StatusCode);
    }

    [Fact]
    public async Task Authenticator_key_is_confirmed_with_a_totp_code_signs_in_and_is_removed()
    {
        var (admin, _, _) = await factory.CreateSignedInClientAsync();
        var (userId, email) = await CreateUserAsync(admin);
        // The admin fetches the user's shared key as Base32 text. OtpNet decodes it and computes
        // the same time-based codes the server checks.
        var key = (await Data(Post(admin, "api/authenticator/auth-token", new { userId }))).GetProperty("sharedKey").GetString()!;
        var totp = new Totp(Base32Encoding.ToBytes(key));
        // Adding 500000 modulo 1000000 always changes the current code while keeping six digits.
        // For example, 123456 becomes 623456 and 765432 becomes 265432.
        var wrong = ((int.Parse(totp.ComputeTotp()) + 500_000) % 1_000_000).ToString("D6");
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(admin, "api/authenticator/set-auth-token", new { userId, code = wrong })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Post(admin, "api/authenticator/set-auth-token", new { userId, code = totp.ComputeTotp() })).StatusCode);

        var anonymous = factory.CreateClient();
        // Once the key is confirmed, password sign-in reports Authenticator as the pending MFA
        // method.
        Assert.Equal("Authenticator", (await Data(Post(anonymous, "api/Auth/authenticate", new { email, password = Password }))).GetProperty("mfaMethod").GetString());
        await Data(Post(anonymous, "api/Auth/mfa/verify", new { userId = userId.ToString(), code = totp.ComputeTotp() }));

        Assert.Equal(HttpStatusCode.OK, (await Post(admin, "api/authenticator/remove-auth-token", new { userId })).StatusCode);
        // Removing the key resets the stored MfaMethod to None.
        Assert.Equal(MfaMethod.None, factory.WithDb(db => db.Users.Single(u => u.Id == userId).MfaMethod));
        Assert.Equal(HttpStatusCode.NotFound, (await Post(admin, "api/authenticator/auth-token", new { userId = Guid.NewGuid() })).StatusCode);
    }

    [Fact]
    public async Task Users_and_roles_of_another_organization_are_not_found()
    {
        var (owner, _, _) = await factory.CreateSignedInClientAsync();
        var (other, _, _) = await factory.CreateSignedInClientAsync();
        var (userId, _) = await CreateUserAsync(owner);
        var roleId = (await ApiFactory.DataAsync(await owner.PostAsJsonAsync("api/Roles", new { name = "Mine" }))).GetGuid();

        // The second organization gets 404 for the owner's user and role, as if they did not
        // exist.
        Assert.Equal(HttpStatusCode.NotFound, (await other.GetAsync($"api/Users/{userId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await other.DeleteAsync($"api/Users/{userId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await other.PutAsJsonAsync($"api/Roles/{roleId}", new { name = "Theirs" })).StatusCode);
        // Enrolling another user's email MFA is forbidden whatever the organization, so here the
        // answer is 403, not 404.
        Assert.Equal(HttpStatusCode.Forbidden, (await Post(other, "api/Auth/mfa/enroll-email", new { userId = userId.ToString() })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Post(other, $"api/SecurityAccess/users/{userId}/enable-mfa")).StatusCode);
        // The owner's role keeps its name after the other organization's rejected PUT.
        Assert.Equal("Mine", (await Data(owner.GetAsync($"api/Roles/{roleId}"))).GetProperty("name").GetString());
    }

    [Fact]
    public async Task Lookups_answer_all_22_lists_from_stored_data_and_enums()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        await client.PostAsJsonAsync("api/Roles", new { name = "Coder" });
        await client.PostAsJsonAsync("api/Roles", new { name = "Biller" });
        var payer = (await ApiFactory.DataAsync(await client.PostAsJsonAsync("api/Payers", new { payerName = "Lookup Payer", aliases = "", entityType = 0 }))).GetGuid();
        await client.PostAsJsonAsync("api/Plans", new { planName = "Plan A", payerId = payer });
        await client.PostAsJsonAsync("api/Plans", new { planName = "Plan B" });

        // These 21 lists each answer a bare JSON array. Organizations, checked next, makes the
        // 22nd and answers a paged object with totalCount instead.
        string[] lists = ["roles", "modules", "visibility-levels", "user-statuses", "entities", "payers", "plans", "payer-entity-types",
            "plan-categories", "plan-types", "plan-products", "plan-funding", "nsa-categories", "entity-providers", "participation-statuses",
            "participation-sources", "ar-analysis-session-statuses", "entity-types", "specialties", "provider-credentials", "location-types"];
        foreach (var list in lists)
            Assert.Equal(JsonValueKind.Array, (await Data(client.GetAsync($"api/Lookups/{list}"))).ValueKind);
        Assert.True((await Data(client.GetAsync("api/Lookups/Organizations"))).GetProperty("totalCount").GetInt32() >= 1);

        // Coder was created before Biller, but the lookup returns them ordered by name. The result
        // is exact because this new organization has no other roles.
        Assert.Equal(["Biller", "Coder"], (await Data(client.GetAsync("api/Lookups/roles"))).EnumerateArray().Select(r => r.GetProperty("name").GetString()));
        Assert.Equal(2, (await Data(client.GetAsync("api/Lookups/plans"))).GetArrayLength());
        // The payerId filter keeps only Plan A. Plan B has no payer, and the unfiltered lookup
        // above counts both.
        Assert.Equal("Plan A", (await Data(client.GetAsync($"api/Lookups/plans?payerId={payer}")))[0].GetProperty("planName").GetString());
        Assert.Contains("Organization", (await Data(client.GetAsync("api/Lookups/visibility-levels"))).EnumerateArray().Select(v => v.GetProperty("value").GetString()));
        // A payerId that is not a Guid is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/Lookups/plans?payerId=nope")).StatusCode);
    }

    [Fact]
    public async Task Support_requests_are_recorded_and_mailed_under_both_routes()
    {
        var (client, _, callerId) = await factory.CreateSignedInClientAsync();
        var subject = "Help " + Guid.NewGuid().ToString("N")[..6];
        Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/Support/contact-support", new { subject, description = "Export fails",
            attachments = new[] { new { fileName = "log.txt", contentType = "text/plain", contentBase64 = "aGVsbG8=" } } })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await Post(client, "api/Support/feature-request", new { title = "Dark mode", description = "Please" })).StatusCode);
        // An empty subject and a description of one space are both rejected, on either route.
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/Support/contact-support", new { subject = "", description = "x" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await Post(client, "api/Support/feature-request", new { title = "x", description = " " })).StatusCode);

        // A multipart form posts to the second route, with the file bound through the indexed
        // field name Attachments[0].File.
        using var contact = new MultipartFormDataContent { { new StringContent("Form ticket"), "Subject" }, { new StringContent("Sent as form"), "Description" },
            { new ByteArrayContent("note"u8.ToArray()), "Attachments[0].File", "note.txt" } };
        var ticket = (await Data(client.PostAsync("api/ContactSupport", contact))).GetProperty("id").GetGuid();
        // The feature-request form repeats the plain field name Attachments for two files, and
        // both are stored.
        using var idea = new MultipartFormDataContent { { new StringContent("Form idea"), "Title" }, { new StringContent("Sent as form"), "Description" },
            { new ByteArrayContent("a"u8.ToArray()), "Attachments", "a.txt" }, { new ByteArrayContent("b"u8.ToArray()), "Attachments", "b.txt" } };
        var ideaId = (await Data(client.PostAsync("api/feature-requests", idea))).GetProperty("id").GetGuid();
        // The single stored attachment key ends with "_note.txt", the uploaded file name after a
        // prefix.
        Assert.EndsWith("_note.txt", Assert.Single(factory.WithDb(db => db.SupportRequests.Single(r => r.Id == ticket)).AttachmentKeys));
        Assert.Equal(2, factory.WithDb(db => db.SupportRequests.Single(r => r.Id == ideaId)).AttachmentKeys.Count);

        // The JSON-route request is stored under the caller's user id with its one attachment. Its
        // subject also appears in a mail written to MailFolder.
        var stored = factory.WithDb(db => db.SupportRequests.Single(r => r.Subject == subject));
        Assert.Equal(callerId, stored.UserId);
        Assert.Single(stored.AttachmentKeys);
        Assert.Contains(Directory.GetFiles(factory.MailFolder, "*.eml"), f => File.ReadAllText(f).Contains(subject));
    }

    [Fact]
    public async Task Audit_logs_list_the_changes_and_mfa_events_with_search_action_filter_and_paging()
    {
        var (client, _, callerId) = await factory.CreateSignedInClientAsync();
        // The response is not checked. The call only adds to the changes logged before the role is
        // created and deleted.
        await client.PutAsJsonAsync("api/SecurityAccess/settings", new { mfaFrequency = "EveryLogin", inactivityTimeoutMinutes = 30 });
        var (userId, _) = await CreateUserAsync(client);
        var roleId = (await ApiFactory.DataAsync(await client.PostAsJsonAsync("api/Roles", new { name = "Short-lived" }))).GetGuid();
        // Creating and then deleting the role leaves a delete entry whose entityId is the role id
        // as text.
        await client.DeleteAsync($"api/Roles/{roleId}");
        await Post(client, $"api/SecurityAccess/users/{userId}/enable-mfa", new { reason = "audit" });

        // The lowercase action "delete" still matches the logged action.
        var deleted = await Data(client.GetAsync("api/audit-logs/general?search=Role&action=delete"));
        Assert.Equal(roleId.ToString(), deleted.GetProperty("items")[0].GetProperty("entityId").GetString());
        // With a page size of 1, at least three total pages means at least three general audit
        // entries.
        var page = await Data(client.GetAsync("api/audit-logs/general?pageNumber=2&pageSize=1"));
        Assert.True(page.GetProperty("totalPages").GetInt32() >= 3);
        Assert.Equal(0, factory.WithDb(db => db.AuditLogs.Count(l => l.EntityId == callerId.ToString() && l.Action == "Update"))); // no row per request
        // Page numbers start at 1, so page 0 is rejected with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/audit-logs/general?pageNumber=0")).StatusCode);

        // The enable-mfa call above shows up in the MFA log for the target user, with its reason
        // "audit" as the detail.
        var mfa = await Data(client.GetAsync("api/audit-logs/mfa?search=AdminMfa"));
        Assert.Equal(userId, mfa.GetProperty("items")[0].GetProperty("userId").GetGuid());
        Assert.Equal("audit", mfa.GetProperty("items")[0].GetProperty("detail").GetString());
    }
}
