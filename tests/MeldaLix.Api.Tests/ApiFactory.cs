/*
 * Hosts the real application in memory for the API tests and points its database connection, mail
 * pickup folder and upload root at test-only values through configuration settings. The
 * constructor drops the test database before the host is first built. Tests then get signed-in
 * clients by storing an organization and user directly and minting a token with the host's own JWT
 * options. Helpers build multipart uploads and unwrap the response envelope, and the collection
 * definition lets every test class marked with it share one instance.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using MeldaLix.Domain.Entities;
using MeldaLix.Infrastructure.Identity;
using MeldaLix.Infrastructure.Persistence;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace MeldaLix.Api.Tests;

/// <summary>
/// Starts the program against a test database (MELDALIX_TEST_DB, else meldalix_test on the CI
/// server), dropped once so the schema is made anew from the model. Mail goes to a pickup folder.
/// </summary>
public class ApiFactory : WebApplicationFactory<Program>
{
    /// <summary>
    /// Static so that the constructor, which runs before the host exists, and ConfigureWebHost both
    /// target the same database.
    /// </summary>
    public static readonly string ConnectionString = Environment.GetEnvironmentVariable("MELDALIX_TEST_DB")
        ?? "Host=127.0.0.1;Port=5432;Database=meldalix_test;Username=meldalix;Password=meldalix";

    /// <summary>
    /// Each factory gets its own random folder under the temp path; AuthTests reads the mailed .eml
    /// files from here.
    /// </summary>
    public string MailFolder { get; } = Path.Combine(Path.GetTempPath(), "meldalix-mail-" + Guid.NewGuid().ToString("N"));
    public string UploadFolder { get; } = Path.Combine(Path.GetTempPath(), "meldalix-files-" + Guid.NewGuid().ToString("N"));

    public ApiFactory()
    {
        // A standalone context is built by hand because resolving one from Services would start
        // the host before the database has been dropped.
        using var context = new ApplicationDbContext(new DbContextOptionsBuilder<ApplicationDbContext>().UseNpgsql(ConnectionString).Options);
        context.Database.EnsureDeleted();
    }

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // UseSetting overrides these configuration keys for the hosted app only, so each test run
        // writes nowhere but the test database and the two temp folders.
        builder.UseSetting("ConnectionStrings:DefaultConnection", ConnectionString);
        builder.UseSetting("Mail:PickupDirectory", MailFolder);
        builder.UseSetting("FileStorage:RootPath", UploadFolder);
    }

    /// <summary>
    /// The scope, and with it the context, is disposed as soon as the action returns, so the action
    /// must finish its work synchronously and return a plain value such as the SaveChanges count.
    /// </summary>
    public T WithDb<T>(Func<ApplicationDbContext, T> action)
    {
        using var scope = Services.CreateScope();
        return action(scope.ServiceProvider.GetRequiredService<ApplicationDbContext>());
    }

    /// <summary>Stores a new organization and user and returns a client holding a token for them.</summary>
    public async Task<(HttpClient Client, Guid OrganizationId, Guid UserId)> CreateSignedInClientAsync()
    {
        using var scope = Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<ApplicationDbContext>();
        // The first 8 hex characters of a new GUID keep organization names distinct across tests
        // sharing the database.
        var organization = new Organization { Name = "Org " + Guid.NewGuid().ToString("N")[..8] };
        var user = new User { Email = $"{Guid.NewGuid():N}@test.local", FirstName = "Test", LastName = "User", Organization = organization };
        db.AddRange(organization, user);
        await db.SaveChangesAsync();

        // Issuer, audience and signing key come from the host's own JwtOptions, so the token
        // matches whatever the running app is configured with.
        var jwt = scope.ServiceProvider.GetRequiredService<IOptions<JwtOptions>>().Value;
        var token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
            jwt.Issuer, jwt.Audience,
            new[] { new Claim(ClaimTypes.NameIdentifier, user.Id.ToString()), new Claim(CurrentUser.OrganizationIdClaim, organization.Id.ToString()) },
            expires: DateTime.UtcNow.AddHours(1),
            signingCredentials: new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwt.SigningKey)), SecurityAlgorithms.HmacSha256)));

        // The Bearer header is set on DefaultRequestHeaders, so it goes with every request this
        // client sends.
        var client = CreateClient();
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return (client, organization.Id, user.Id);
    }

    /// <summary>An import upload: the rows (header first) in the first sheet of an xlsx file sent as "file".</summary>
    public static MultipartFormDataContent Sheet(params string[][] rows)
    {
        using var workbook = new ClosedXML.Excel.XLWorkbook();
        var sheet = workbook.AddWorksheet("Sheet1");
        // Row and column indexes are shifted by one because sheet cells are 1-based; rows may
        // differ in length.
        for (var r = 0; r < rows.Length; r++)
            for (var c = 0; c < rows[r].Length; c++)
                sheet.Cell(r + 1, c + 1).Value = rows[r][c];
        var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return new MultipartFormDataContent { { new ByteArrayContent(stream.ToArray()), "file", "import.xlsx" } };
    }

    /// <summary>Reads the "data" member of the response envelope.</summary>
    public static async Task<JsonElement> DataAsync(HttpResponseMessage response)
    {
        var body = await response.Content.ReadFromJsonAsync<JsonElement>();
        // A body without a "data" member is returned whole; TryGetProperty throws if the body is
        // not a JSON object.
        return body.TryGetProperty("data", out var data) ? data : body;
    }
}

/// <summary>
/// xUnit gives every class in the "api" collection the same ApiFactory and runs those classes one
/// after another, so the database is dropped once per run.
/// </summary>
[CollectionDefinition(Name)]
public class ApiCollection : ICollectionFixture<ApiFactory>
{
    public const string Name = "api";
}
