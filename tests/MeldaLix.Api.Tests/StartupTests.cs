/*
 * Checks that the API starts with a working schema: signing in through ApiFactory stores the user
 * row under its organization in the database.
 */
namespace MeldaLix.Api.Tests;

[Collection(ApiCollection.Name)]
public class StartupTests(ApiFactory factory)
{
    [Fact]
    public async Task Start_creates_the_schema_and_a_signed_in_user_is_stored()
    {
        var (_, organizationId, userId) = await factory.CreateSignedInClientAsync();

        Assert.True(factory.WithDb(db => db.Users.Any(u => u.Id == userId && u.OrganizationId == organizationId)));
    }
}
