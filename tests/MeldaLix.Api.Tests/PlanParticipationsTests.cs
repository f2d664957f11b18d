/*
 * Integration tests for plan participations held by entities, facilities, and group and rendering
 * providers, all run through a signed-in client from ApiFactory. SetUpAsync signs in and builds a
 * fresh setup for each test: an entity, a provider linked to it, a payer and two plans (Gold,
 * Silver). Body turns the setup's ids into a request whose owner key varies by kind, so one helper
 * serves every route. The tests cover single and bulk creation, filtered and sorted listing,
 * detail, updates, date-range validation, 404 for unknown or foreign references, single and bulk
 * deletion, all-or-nothing spreadsheet import, and a second kebab-case route with as-of-date
 * queries and provider lookups.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using ClosedXML.Excel;

namespace MeldaLix.Api.Tests;

[Collection(ApiCollection.Name)]
public class PlanParticipationsTests(ApiFactory factory)
{
    /// <summary>
    /// Requires 201 Created and returns the response data read as a Guid, failing the test on any
    /// other status.
    /// </summary>
    private static async Task<Guid> CreateAsync(HttpClient client, string url, object body)
    {
        var response = await client.PostAsJsonAsync(url, body);
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return (await ApiFactory.DataAsync(response)).GetGuid();
    }

    /// <summary>
    /// Accepts any 2xx status and passes the URL as the failure message, so a failing query shows
    /// which request broke.
    /// </summary>
    private static async Task<JsonElement> GetAsync(HttpClient client, string url)
    {
        var response = await client.GetAsync(url);
        Assert.True(response.IsSuccessStatusCode, url);
        return await ApiFactory.DataAsync(response);
    }

    /// <summary>
    /// Each call signs in afresh, so every test starts with its own records, and the id counts
    /// asserted later include only what the test itself creates.
    /// </summary>
    private async Task<(HttpClient Client, Guid Entity, Guid Provider, Guid Payer, Guid Gold, Guid Silver)> SetUpAsync()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        var entity = await CreateAsync(client, "api/Entities", new { legalName = "Alpha Clinic", taxId = "123456789", groupNpi = "1234567890", type = 2, specialties = new[] { 1 } });
        // The provider is attached to the entity through entityIds, which the practices lookup in
        // the last test returns. Its npi is the value the import rows refer to in "Provider NPI".
        var provider = await CreateAsync(client, "api/EntityProviders", new { entityIds = new[] { entity }, providerName = "Dr. Who", npi = "1234567890", ssn = "", credential = 1 });
        var payer = await CreateAsync(client, "api/Payers", new { payerName = "Acme", aliases = "", entityType = 0 });
        var gold = await CreateAsync(client, "api/Plans", new { planName = "Gold", payerId = payer });
        var silver = await CreateAsync(client, "api/Plans", new { planName = "Silver", payerId = payer });
        return (client, entity, provider, payer, gold, silver);
    }

    /// <summary>
    /// A dictionary is used because the owner property name differs per route (entityId,
    /// facilityId, entityProviderId). A null ownerId, plan or end date is sent as JSON null. By
    /// default the effective range starts 2025-01-01 with no end, and the row is active.
    /// </summary>
    private static object Body(string owner, Guid? ownerId, Guid payer, Guid? plan, string from = "2025-01-01", string? to = null, bool isActive = true) =>
        new Dictionary<string, object?>
        {
            [owner] = ownerId, ["payerId"] = payer, ["planId"] = plan, ["participationStatus"] = 1,
            ["effectiveFrom"] = from, ["effectiveTo"] = to, ["source"] = 1, ["isActive"] = isActive
        };

    [Fact]
    public async Task Entity_participations_are_created_in_bulk_listed_detailed_updated_and_deleted()
    {
        var (client, entity, _, payer, gold, silver) = await SetUpAsync();
        // Gold gets one participation here, and the bulk call adds Gold again plus Silver. It
        // returns two created items, so a second Gold row for the same entity is accepted.
        var one = await CreateAsync(client, "api/EntityPlanParticipations", Body("entityId", entity, payer, gold));
        var bulk = await client.PostAsJsonAsync("api/EntityPlanParticipations/bulk", new { entityId = entity, payerId = payer, planIds = new[] { gold, silver }, participationStatus = 3, source = 3 });
        Assert.Equal(2, (await ApiFactory.DataAsync(bulk)).GetArrayLength());

        // The entity now has three rows. The partial, lowercase filterPlan "silv" keeps only the
        // Silver one, so the total is 1.
        var list = await GetAsync(client, $"api/EntityPlanParticipations?entityId={entity}&filterPlan=silv&sortBy=planName&sortOrder=desc");
        Assert.Equal(1, list.GetProperty("totalCount").GetInt32());
        Assert.Equal("Silver", list.GetProperty("items")[0].GetProperty("planName").GetString());

        var detail = await GetAsync(client, $"api/EntityPlanParticipations/{one}");
        Assert.Equal("Alpha Clinic", detail.GetProperty("entityName").GetString());
        Assert.Equal("Acme", detail.GetProperty("payerName").GetString());

        Assert.True((await client.PutAsJsonAsync($"api/EntityPlanParticipations/{one}", Body("entityId", entity, payer, silver, to: "2025-12-31", isActive: false))).IsSuccessStatusCode);
        // Only the first ten characters, the date part, are compared, so any time suffix in the
        // returned value does not matter.
        Assert.Equal("2025-12-31", (await GetAsync(client, $"api/EntityPlanParticipations/{one}")).GetProperty("effectiveTo").GetString()![..10]);

        // Rules: end before start is invalid; an unknown entity or plan is not found.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/EntityPlanParticipations", Body("entityId", entity, payer, gold, "2025-05-01", "2025-04-01"))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("api/EntityPlanParticipations", Body("entityId", Guid.NewGuid(), payer, gold))).StatusCode);
        // In bulk, one unknown plan id is enough to fail the whole request with 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("api/EntityPlanParticipations/bulk", new { entityId = entity, payerId = payer, planIds = new[] { Guid.NewGuid() }, participationStatus = 1, source = 1 })).StatusCode);

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"api/EntityPlanParticipations/{one}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/EntityPlanParticipations/{one}")).StatusCode);
        // After the single row is deleted, the list holds only the two bulk rows. Deleting them in
        // bulk leaves a total of 0.
        var rest = (await GetAsync(client, "api/EntityPlanParticipations")).GetProperty("items").EnumerateArray().Select(i => i.GetProperty("id").GetGuid()).ToArray();
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("api/EntityPlanParticipations/bulk-delete", new { ids = rest })).StatusCode);
        Assert.Equal(0, (await GetAsync(client, "api/EntityPlanParticipations")).GetProperty("totalCount").GetInt32());

        // Another organization sees none of it.
        var (other, _, _) = await factory.CreateSignedInClientAsync();
        // The second sign-in refers to this organization's entity, payer and plan and gets 404, so
        // references across organizations are not found.
        Assert.Equal(HttpStatusCode.NotFound, (await other.PostAsJsonAsync("api/EntityPlanParticipations", Body("entityId", entity, payer, gold))).StatusCode);
    }

    [Fact]
    public async Task Facility_participations_are_managed()
    {
        var (client, entity, _, payer, gold, _) = await SetUpAsync();
        // The facility belongs to the setup's entity, and its name "North Wing" is what the
        // partial filter "north" matches.
        var facility = await CreateAsync(client, "api/Facilities", new { name = "North Wing", facilityType = "ASC", addressLine1 = "2 Elm", addressLine2 = "", zipCode = "12345", entityId = entity, posCode = "24" });
        var id = await CreateAsync(client, "api/FacilityPlanParticipations", Body("facilityId", facility, payer, gold));
        // The row starts on 2025-01-01, which is after the 2024-12-31 lower bound for
        // effectiveFrom, and its status is 1, so all three filters keep it.
        var list = await GetAsync(client, "api/FacilityPlanParticipations?filterFacility=north&filterParticipationStatus=1&filterEffectiveFromFrom=2024-12-31");
        Assert.Equal(id, list.GetProperty("items")[0].GetProperty("id").GetGuid());
        Assert.Equal("North Wing", (await GetAsync(client, $"api/FacilityPlanParticipations/{id}")).GetProperty("facilityName").GetString());
        // An end date before the start is rejected on update as well as on create.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync($"api/FacilityPlanParticipations/{id}", Body("facilityId", facility, payer, gold, "2025-05-01", "2025-01-01"))).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("api/FacilityPlanParticipations", Body("facilityId", facility, payer, Guid.NewGuid()))).StatusCode);
        // The plan may be cleared on update: a null planId is accepted.
        Assert.True((await client.PutAsJsonAsync($"api/FacilityPlanParticipations/{id}", Body("facilityId", facility, payer, null))).IsSuccessStatusCode);
        var second = await CreateAsync(client, "api/FacilityPlanParticipations", Body("facilityId", facility, payer, gold));
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("api/FacilityPlanParticipations/bulk-delete", new { ids = new[] { second } })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"api/FacilityPlanParticipations/{id}")).StatusCode);
        // A second delete of the same id answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"api/FacilityPlanParticipations/{id}")).StatusCode);
    }

    /// <summary>
    /// The same steps run against both provider routes, which take an entityProviderId owner and
    /// the same import layout.
    /// </summary>
    [Theory]
    [InlineData("api/GroupProviderPlanParticipations")]
    [InlineData("api/RenderingProviderPlanParticipations")]
    public async Task Provider_participations_are_managed_and_imported_all_or_nothing(string url)
    {
        var (client, _, provider, payer, gold, silver) = await SetUpAsync();
        var id = await CreateAsync(client, url, Body("entityProviderId", provider, payer, gold));
        // filterProvider "who" matches "Dr. Who", and the planName search on "gold" keeps the
        // single Gold row.
        var list = await GetAsync(client, $"{url}?filterProvider=who&searchFields=planName&search=gold");
        Assert.Equal(1, list.GetProperty("totalCount").GetInt32());
        Assert.Equal("Dr. Who", (await GetAsync(client, $"{url}/{id}")).GetProperty("providerName").GetString());
        Assert.True((await client.PutAsJsonAsync($"{url}/{id}", Body("entityProviderId", provider, payer, silver))).IsSuccessStatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync(url, Body("entityProviderId", Guid.NewGuid(), payer, gold))).StatusCode);

        Assert.True((await client.GetAsync($"{url}/templates/import")).IsSuccessStatusCode);
        string[] header = ["Provider NPI", "Payer Name", "Plan Name", "Participation Status", "Effective From", "Effective To", "Source", "Is Active"];
        // Row 2 is valid. Row 3 names the unknown plan "Nope" and ends before it starts. The file
        // is refused with a "Row 3" message, and the total stays at 1, so valid row 2 was not
        // saved either.
        var bad = await client.PostAsync($"{url}/import", ApiFactory.Sheet(header,
            ["1234567890", "Acme", "Gold", "InNetwork", "2025-01-01", "", "", "Yes"],
            ["1234567890", "Acme", "Nope", "InNetwork", "2025-03-01", "2025-01-01", "", "Yes"]));
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        Assert.Contains("Row 3", await bad.Content.ReadAsStringAsync());
        Assert.Equal(1, (await GetAsync(client, url)).GetProperty("totalCount").GetInt32());
        // Lowercase payer and plan names resolve. The text values "Pending" and "No" are accepted,
        // and blank Effective To and Source cells are allowed.
        var good = await client.PostAsync($"{url}/import", ApiFactory.Sheet(header, ["1234567890", "acme", "gold", "Pending", "2025-01-01", "", "", "No"]));
        Assert.True(good.IsSuccessStatusCode);

        // Two rows remain: the one created and updated above, and the one just imported.
        var ids = (await GetAsync(client, url)).GetProperty("items").EnumerateArray().Select(i => i.GetProperty("id").GetGuid()).ToArray();
        Assert.Equal(2, ids.Length);
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"{url}/{ids[0]}")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync($"{url}/bulk-delete", new { ids = ids[1..] })).StatusCode);
        // Deleting already-deleted ids in bulk is answered with 400, not 404 or 200.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync($"{url}/bulk-delete", new { ids = ids[1..] })).StatusCode);
    }

    [Fact]
    public async Task Group_participations_answer_on_the_second_route_with_as_of_date_and_lookups()
    {
        var (client, entity, provider, payer, gold, _) = await SetUpAsync();
        const string url = "api/group-provider-plan-participations";
        // This route returns data holding an object with an id property, not a bare Guid, so
        // CreateAsync cannot read it. The row covers January to June 2025.
        var created = await client.PostAsJsonAsync(url, Body("entityProviderId", provider, payer, gold, "2025-01-01", "2025-06-30"));
        var id = (await ApiFactory.DataAsync(created)).GetProperty("id").GetGuid();
        await CreateAsync(client, "api/GroupProviderPlanParticipations", Body("entityProviderId", null, payer, null, "2025-07-01"));

        // 2025-03-01 lies inside only the first row's range, so that row is listed first.
        Assert.Equal(id, (await GetAsync(client, $"{url}?asOfDate=2025-03-01")).GetProperty("items")[0].GetProperty("id").GetGuid());
        // On 2025-08-01 the first row has ended, and only the open-ended July row matches, giving
        // 1.
        Assert.Equal(1, (await GetAsync(client, $"{url}?asOfDate=2025-08-01&payerId={payer}")).GetProperty("totalCount").GetInt32());
        Assert.Equal(2, (await GetAsync(client, $"{url}?page=1&pageSize=5")).GetProperty("totalCount").GetInt32());
        // Only the first row names the provider, so it heads the provider's participation list.
        Assert.Equal(id, (await GetAsync(client, $"{url}/{provider}/plan-participations"))[0].GetProperty("id").GetGuid());
        // The practices of the provider are the entities it was linked to, here the setup's
        // entity.
        Assert.Equal(entity, (await GetAsync(client, $"{url}/{provider}/practices"))[0].GetProperty("id").GetGuid());

        // The same end-before-start rule applies on this route's update.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PutAsJsonAsync($"{url}/{id}", Body("entityProviderId", provider, payer, gold, "2025-05-01", "2025-01-01"))).StatusCode);
        Assert.True((await client.PutAsJsonAsync($"{url}/{id}", Body("entityProviderId", provider, payer, null))).IsSuccessStatusCode);
        Assert.True((await client.DeleteAsync($"{url}/{id}")).IsSuccessStatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"{url}/{id}")).StatusCode);
    }
}
