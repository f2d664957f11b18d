/*
 * Integration tests that drive the user, role, permission, profile and organization endpoints over
 * HTTP through the shared ApiFactory. They check results either in the JSON payload or directly in
 * the database through factory.WithDb. Most tests start from CreateSignedInClientAsync, which
 * yields an authenticated client with its organization and user ids, while anonymous flows use
 * factory.CreateClient instead. Mailed tokens are recovered by scanning the .eml files under
 * MailFolder, and uploads are checked as files under UploadFolder. Helpers create users through
 * the API, so each test builds its own data with unique addresses.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Api.Tests;

/// <summary>
/// Shares one ApiFactory instance with StartupTests through the collection, so these tests run
/// against the same factory and must not assume an empty store.
/// </summary>
[Collection(ApiCollection.Name)]
public class UsersTests(ApiFactory factory)
{
    /// <summary>
    /// Fixed module ids, sent in moduleIds and compared against the ids and permissions the API
    /// returns.
    /// </summary>
    private static readonly Guid UsersModule = new("00000000-0000-0000-0000-000000000001");
    private static readonly Guid RolesModule = new("00000000-0000-0000-0000-000000000002");

    /// <summary>
    /// The N format gives a 32-hex-digit local part, which keeps every address unique so creates
    /// never collide on email across tests sharing the factory.
    /// </summary>
    private static string NewEmail() => $"{Guid.NewGuid():N}@example.test";

    /// <summary>
    /// Creates a user through the public endpoint with one module, asserts 201 Created and returns
    /// the new Guid read from the payload. Passing null as the password sends no password, which
    /// the invitation test relies on to get a mailed link.
    /// </summary>
    private async Task<Guid> CreateUserAsync(HttpClient client, string userName, string email, string? password = "Passw0rd!x", Guid? roleId = null)
    {
        var response = await client.PostAsJsonAsync("api/Users", new { userName, email, password, roleId, moduleIds = new[] { UsersModule } });
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return (await ApiFactory.DataAsync(response)).GetGuid();
    }

    /// <summary>The token of the last mail sent to this address (quoted-printable line breaks removed).</summary>
    private string MailToken(string email)
    {
        // Reads every saved mail and removes quoted-printable soft line breaks ('=' at line end).
        // It also turns '=3D' back into '=', so the link is contiguous. It then keeps the last
        // mail that names this address, and Last throws if no mail mentions it.
        var text = Directory.GetFiles(factory.MailFolder, "*.eml").Select(File.ReadAllText)
            .Select(t => t.Replace("=\r\n", "").Replace("=3D", "=")).Last(t => t.Contains(email));
        // The token is the run of uppercase hex digits after 'token='. If the pattern is absent,
        // the group value is an empty string.
        return Regex.Match(text, "token=([0-9A-F]+)").Groups[1].Value;
    }

    /// <summary>
    /// Reads the integer Number that the legacy routes use to address a user, since the create
    /// endpoint returns only the Guid.
    /// </summary>
    private int Number(Guid id) => factory.WithDb(db => db.Users.Single(u => u.Id == id).Number);

    [Fact]
    public async Task Users_list_searches_sorts_and_pages()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        await CreateUserAsync(client, "zeta-list", NewEmail());
        await CreateUserAsync(client, "alpha-list", NewEmail());

        // The search '-LIST' is uppercase while the names are lowercase, so this expects
        // case-insensitive matching. With two matches and pageSize=1, totalPages is 2. Ascending
        // userName order puts alpha-list first even though it was created second.
        var page = await ApiFactory.DataAsync(await client.GetAsync("api/Users?search=-LIST&searchField=userName&sortBy=userName&sortOrder=asc&pageSize=1"));

        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        Assert.Equal(2, page.GetProperty("totalPages").GetInt32());
        Assert.Equal("alpha-list", page.GetProperty("items")[0].GetProperty("userName").GetString());
    }

    [Fact]
    public async Task User_create_mails_link_whose_token_sets_the_first_password()
    {
        var (client, orgId, _) = await factory.CreateSignedInClientAsync();
        var email = NewEmail();
        // Created without a password, so the account can only be activated through the mailed
        // token.
        var id = await CreateUserAsync(client, "invited", email, password: null);

        var detail = await ApiFactory.DataAsync(await client.GetAsync($"api/Users/{id}"));
        Assert.Equal(email, detail.GetProperty("email").GetString());
        Assert.Equal(orgId, detail.GetProperty("organizationId").GetGuid());

        var anonymous = factory.CreateClient();
        // Sent from a client without the signed-in credentials, since the first password is set
        // before the user can log in.
        var set = await anonymous.PostAsJsonAsync("api/Users/set-initial-password", new { token = MailToken(email), newPassword = "NewPassw0rd", confirmPassword = "NewPassw0rd" });
        Assert.Equal(HttpStatusCode.OK, set.StatusCode);
        Assert.False(string.IsNullOrEmpty(factory.WithDb(db => db.Users.Single(u => u.Id == id).PasswordHash)));
        // Reusing the same token now yields 404, so a token works only once.
        var again = await anonymous.PostAsJsonAsync("api/Users/set-initial-password", new { token = MailToken(email), newPassword = "NewPassw0rd", confirmPassword = "NewPassw0rd" });
        Assert.Equal(HttpStatusCode.NotFound, again.StatusCode);
    }

    [Fact]
    public async Task User_update_delete_and_bulk_delete()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        var id = await CreateUserAsync(client, "to-update", NewEmail());
        var email = NewEmail();

        // Status is sent as a raw number, and the checks below look only at userName and the first
        // module id.
        var put = await client.PutAsJsonAsync($"api/Users/{id}", new { userName = "updated", email, moduleIds = new[] { RolesModule }, status = 2 });
        Assert.Equal(HttpStatusCode.OK, put.StatusCode);
        var detail = await ApiFactory.DataAsync(await client.GetAsync($"api/Users/{id}"));
        Assert.Equal("updated", detail.GetProperty("userName").GetString());
        Assert.Equal(RolesModule, detail.GetProperty("moduleIds")[0].GetGuid());

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"api/Users/{id}")).StatusCode);
        var a = await CreateUserAsync(client, "bulk-a", NewEmail());
        var b = await CreateUserAsync(client, "bulk-b", NewEmail());
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("api/Users/bulk-delete", new { ids = new[] { a, b } })).StatusCode);
        // Both the single delete and the bulk delete are confirmed in the database: none of the
        // three ids may remain.
        Assert.False(factory.WithDb(db => db.Users.Any(u => u.Id == id || u.Id == a || u.Id == b)));
    }

    [Fact]
    public async Task Admin_users_are_created_updated_toggled_managed_and_deleted()
    {
        var (client, orgId, callerId) = await factory.CreateSignedInClientAsync();
        // Admin users come back with an integer adminUserId, and every later admin route below
        // takes that number instead of a Guid.
        var created = await ApiFactory.DataAsync(await client.PostAsJsonAsync("api/Users/new-admin-users", new { userName = "admin1", email = NewEmail() }));
        var number = created.GetProperty("adminUserId").GetInt32();
        Assert.Equal(orgId, created.GetProperty("organizationId").GetGuid());

        var updated = await ApiFactory.DataAsync(await client.PutAsJsonAsync("api/Users/admin-users", new { adminUserId = number, firstName = "Ada" }));
        Assert.Equal("Ada", updated.GetProperty("firstName").GetString());
        // Toggling the freshly created admin user reports SUSPENDED, so a new admin user does not
        // start suspended.
        var toggled = await ApiFactory.DataAsync(await client.PutAsJsonAsync("api/Users/admin-users/toggle-status", new { adminUserId = number }));
        Assert.Equal("SUSPENDED", toggled.GetProperty("statusLabel").GetString());
        // Assigning a manager sends no body, and the calling user becomes the manager.
        var managed = await ApiFactory.DataAsync(await client.PutAsync($"api/Users/{number}/manager", null));
        Assert.Equal(callerId, managed.GetProperty("managerId").GetGuid());

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"api/Users/admin-users/{number}")).StatusCode);
        // A second delete of the same number gives 400 rather than the 404 that other routes here
        // use for missing records.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.DeleteAsync($"api/Users/admin-users/{number}")).StatusCode);
    }

    [Fact]
    public async Task Me_returns_the_caller_and_force_logout_revokes_sessions()
    {
        var (client, orgId, callerId) = await factory.CreateSignedInClientAsync();
        var me = await ApiFactory.DataAsync(await client.GetAsync("api/Users/me"));
        Assert.Equal(callerId, me.GetProperty("id").GetGuid());
        Assert.Equal(orgId, me.GetProperty("organizationId").GetGuid());

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("api/Users/force-logout", null)).StatusCode);
        // Force logout is verified only through the SessionsRevokedAt stamp on the caller's row,
        // not through a further request.
        Assert.NotNull(factory.WithDb(db => db.Users.Single(u => u.Id == callerId).SessionsRevokedAt));
    }

    [Fact]
    public async Task Forgot_password_mails_a_token_that_resets_the_password()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        var email = NewEmail();
        var id = await CreateUserAsync(client, "forgetful", email);
        // Captured before the reset so the final assertion can prove the hash changed.
        var oldHash = factory.WithDb(db => db.Users.Single(u => u.Id == id).PasswordHash);
        var anonymous = factory.CreateClient();

        Assert.Equal(HttpStatusCode.OK, (await anonymous.PostAsJsonAsync("api/Users/forgot-password", new { email })).StatusCode);
        // A wrong token is rejected with 400 before the real one is tried, so the mailed token is
        // still unused when it is sent.
        var wrong = await anonymous.PostAsJsonAsync("api/Users/reset-password", new { email, resetToken = "BAD", newPassword = "Another1!", confirmPassword = "Another1!" });
        Assert.Equal(HttpStatusCode.BadRequest, wrong.StatusCode);
        var reset = await anonymous.PostAsJsonAsync("api/Users/reset-password", new { email, resetToken = MailToken(email), newPassword = "Another1!", confirmPassword = "Another1!" });
        Assert.Equal(HttpStatusCode.OK, reset.StatusCode);
        Assert.NotEqual(oldHash, factory.WithDb(db => db.Users.Single(u => u.Id == id).PasswordHash));
    }

    [Fact]
    public async Task Legacy_users_are_created_read_lose_a_module_and_are_deleted()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        var created = await client.PostAsJsonAsync("api/Users/users", new { userName = "legacy", email = NewEmail(), password = "Passw0rd!x", moduleIds = new[] { UsersModule } });
        // The legacy create route also returns a Guid, which Number turns into the integer used in
        // the legacy paths.
        var number = Number((await ApiFactory.DataAsync(created)).GetGuid());

        var read = await ApiFactory.DataAsync(await client.GetAsync($"api/Users/users/{number}"));
        Assert.Equal("legacy", read.GetProperty("userName").GetString());
        // Removing the same module twice gives OK and then 404, and deleting the user twice below
        // follows the same pattern.
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"api/Users/users/{number}/modules/1")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"api/Users/users/{number}/modules/1")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"api/Users/users/{number}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"api/Users/users/{number}")).StatusCode);
    }

    [Fact]
    public async Task Roles_crud_and_permissions_of_a_role_and_of_the_caller()
    {
        var (client, _, callerId) = await factory.CreateSignedInClientAsync();
        var roleId = (await ApiFactory.DataAsync(await client.PostAsJsonAsync("api/Roles", new { name = "Billing" }))).GetGuid();
        // A second role makes the list hold two entries for this fresh caller, which the
        // totalCount check relies on.
        await client.PostAsJsonAsync("api/Roles", new { name = "Auditor" });
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"api/Roles/{roleId}", new { name = "Billing team", description = "bills" })).StatusCode);
        var roles = await ApiFactory.DataAsync(await client.GetAsync("api/Roles"));
        Assert.Equal(2, roles.GetProperty("totalCount").GetInt32());

        // One permission entry for the roles module, with view and create allowed and update and
        // delete denied. visibilityLevel is sent as its string name.
        var permissions = new { permissions = new[] { new { moduleId = RolesModule, canView = true, canCreate = true, canUpdate = false, canDelete = false, visibilityLevel = "Organization" } } };
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"api/Permissions/role/{roleId}", permissions)).StatusCode);
        // The role is assigned directly in the database, and the lambda returns the SaveChanges
        // result to fit WithDb. The already issued client then sees the new role's permissions, so
        // this expects permissions for "me" to be read per request.
        factory.WithDb(db => { db.Users.Single(u => u.Id == callerId).RoleId = roleId; return db.SaveChanges(); });
        var mine = await ApiFactory.DataAsync(await client.GetAsync("api/Permissions/me"));
        var roleModule = mine.EnumerateArray().Single(p => p.GetProperty("moduleId").GetGuid() == RolesModule);
        Assert.True(roleModule.GetProperty("canCreate").GetBoolean());
        var detail = await ApiFactory.DataAsync(await client.GetAsync($"api/Roles/{roleId}"));
        Assert.Equal("Billing team", detail.GetProperty("name").GetString());

        // Once deleted, the role is gone for reads and a lookup gives 404.
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"api/Roles/{roleId}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/Roles/{roleId}")).StatusCode);
    }

    [Fact]
    public async Task Profile_is_read_updated_given_a_picture_and_keeps_column_preferences()
    {
        var (client, _, callerId) = await factory.CreateSignedInClientAsync();
        var email = NewEmail();
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("api/profile/me", new { userName = "me-myself", email, phone = "555-0100" })).StatusCode);
        var profile = await ApiFactory.DataAsync(await client.GetAsync("api/profile/me"));
        Assert.Equal(email, profile.GetProperty("email").GetString());
        Assert.Equal("555-0100", profile.GetProperty("phone").GetString());

        // The multipart part must be named Picture and carry a file name. Its three bytes are
        // arbitrary content.
        using var form = new MultipartFormDataContent { { new ByteArrayContent([1, 2, 3]), "Picture", "me.png" } };
        // The returned key is both the file name under UploadFolder and the value stored as
        // ProfilePictureUrl.
        var key = (await ApiFactory.DataAsync(await client.PostAsync("api/profile/upload-picture", form))).GetProperty("key").GetString()!;
        Assert.True(File.Exists(Path.Combine(factory.UploadFolder, key)));
        Assert.Equal(key, factory.WithDb(db => db.Users.Single(u => u.Id == callerId).ProfilePictureUrl));

        // Email is sent first with order 2. The check that columns[0] is hidden therefore expects
        // columns returned as sent, not sorted by their order value.
        var columns = new { tableKey = "users", columns = new[] { new { key = "email", visible = false, order = 2 }, new { key = "userName", visible = true, order = 1 } } };
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("api/profile/column-preferences", columns)).StatusCode);
        var saved = await ApiFactory.DataAsync(await client.GetAsync("api/profile/column-preferences?tableKey=users"));
        Assert.False(saved.GetProperty("columns")[0].GetProperty("visible").GetBoolean());
        Assert.Equal(2, saved.GetProperty("columns").GetArrayLength());
    }

    [Fact]
    public async Task Organizations_are_listed_created_and_the_current_one_updated_by_json_form_and_logo()
    {
        var (client, orgId, _) = await factory.CreateSignedInClientAsync();
        var created = await client.PostAsJsonAsync("api/Organizations", new { name = "Acme Health", city = "Austin" });
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        // pageSize=100 keeps the new organization on the first page, since the list is not
        // filtered by name.
        var list = await ApiFactory.DataAsync(await client.GetAsync("api/Organizations?pageSize=100"));
        Assert.Contains(list.GetProperty("items").EnumerateArray(), o => o.GetProperty("name").GetString() == "Acme Health");

        // The current organization is changed three ways: JSON for name and industry, a multipart
        // form field for City, and a Logo file upload. The read-back checks that all three landed
        // on the caller's own organization.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync("api/Organizations/current", new { name = "Renamed", industry = "Care" })).StatusCode);
        using var form = new MultipartFormDataContent { { new StringContent("Austin"), "City" } };
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync("api/Organizations/current/form", form)).StatusCode);
        using var logo = new MultipartFormDataContent { { new ByteArrayContent([1, 2]), "Logo", "logo.png" } };
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("api/Organizations/upload-logo", logo)).StatusCode);

        var current = await ApiFactory.DataAsync(await client.GetAsync("api/Organizations/current"));
        Assert.Equal(orgId, current.GetProperty("id").GetGuid());
        Assert.Equal("Renamed", current.GetProperty("name").GetString());
        Assert.Equal("Austin", current.GetProperty("city").GetString());
        Assert.True(File.Exists(Path.Combine(factory.UploadFolder, current.GetProperty("logoUrl").GetString()!)));
    }

    [Fact]
    public async Task Unknown_ids_get_404_and_empty_or_taken_fields_get_400_or_409()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        // Random Guids exercise the not-found paths for user read, user delete and role
        // permissions.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/Users/{Guid.NewGuid()}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"api/Users/{Guid.NewGuid()}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/Permissions/role/{Guid.NewGuid()}")).StatusCode);
        // Empty or whitespace-only names and a missing tableKey are each rejected with 400. The
        // user create here omits the password.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/Users", new { userName = "", email = NewEmail() })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/Roles", new { name = " " })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync("api/Organizations/current", new { name = "" })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync("api/profile/column-preferences")).StatusCode);
        var email = NewEmail();
        await CreateUserAsync(client, "taken", email);
        // Reusing an email that is already taken gives 409 Conflict, even with a different
        // userName.
        Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsJsonAsync("api/Users", new { userName = "again", email })).StatusCode);
    }
}
