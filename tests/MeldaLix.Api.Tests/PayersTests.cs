/*
 * Integration tests that drive the payer and plan endpoints over HTTP through a signed-in client
 * from the shared ApiFactory, checking status codes and JSON bodies. Each test signs in with
 * CreateSignedInClientAsync, creates its own payers and plans through PostAsync, then lists,
 * filters, updates and deletes them and asserts on what comes back. The counts it asserts, such as
 * exactly two payers for a day, assume that each sign-in sees only the records it created. The
 * import test builds spreadsheets with ApiFactory.Sheet, posts them to the import endpoints, and
 * checks both the per-row error text and, through WithDb filtered by the sign-in's organization
 * id, that a rejected file stores nothing.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using ClosedXML.Excel;

namespace MeldaLix.Api.Tests;

[Collection(ApiCollection.Name)]
public class PayersTests(ApiFactory factory)
{
    /// <summary>
    /// Requires exactly 201 Created and returns the response data read as a Guid. Any other status
    /// fails the test before the body is read, so callers can chain ids without checking them.
    /// </summary>
    private static async Task<Guid> PostAsync(HttpClient client, string url, object body)
    {
        var response = await client.PostAsJsonAsync(url, body);
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return (await ApiFactory.DataAsync(response)).GetGuid();
    }

    [Fact]
    public async Task Payers_are_created_listed_detailed_updated_and_bulk_deleted()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        // The plan is created first so its id can be linked to the payer through planIds, which
        // the plan-name sort and search below depend on.
        var plan = await PostAsync(client, "/api/Plans", new { planName = "Gold PPO" });
        var acme = await PostAsync(client, "/api/Payers", new
        {
            payerName = "Acme Health", aliases = "ACME", entityType = 0, planIds = new[] { plan },
            addresses = new[] { new { addressLine1 = "1 Main St", addressLine2 = "", city = "Austin", state = "TX", zip = "78701", label = "HQ" } },
            phoneNumbers = new[] { new { phoneNumber = "555-0100", label = "Main" } }
        });
        var zen = await PostAsync(client, "/api/Payers", new { payerName = "Zen Care", aliases = "", entityType = 1 });
        // A name of one space is rejected with 400, so blank-but-not-empty names count as missing.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/Payers", new { payerName = " ", aliases = "", entityType = 0 })).StatusCode);

        // Acme is linked to "Gold PPO" and Zen has no plan, and the expected order puts Acme first
        // when sorting ascending by plan names.
        var listResponse = await client.GetAsync("/api/Payers?sortBy=currentPlanNames&sortOrder=asc");
        Assert.True(listResponse.IsSuccessStatusCode, await listResponse.Content.ReadAsStringAsync());
        var list = await ApiFactory.DataAsync(listResponse);
        Assert.Equal(new[] { "Acme Health", "Zen Care" }, list.GetProperty("items").EnumerateArray().Select(p => p.GetProperty("payerName").GetString()));
        // Takes the first payer's creation day as yyyy-MM-dd and uses it as both bounds. Both
        // payers were created on that day at times after midnight, so getting 2 shows the upper
        // bound takes in the whole day.
        var day = list.GetProperty("items")[0].GetProperty("createdOn").GetDateTime().ToString("yyyy-MM-dd");
        Assert.Equal(2, (await ApiFactory.DataAsync(await client.GetAsync($"/api/Payers?filterCreatedFrom={day}&filterCreatedTo={day}"))).GetProperty("totalCount").GetInt32());
        // The lowercase "gold" still matches "Gold PPO", and only Acme carries that plan, so the
        // total is 1.
        var foundResponse = await client.GetAsync("/api/Payers?search=gold&searchField=currentPlanNames");
        Assert.True(foundResponse.IsSuccessStatusCode, await foundResponse.Content.ReadAsStringAsync());
        var found = await ApiFactory.DataAsync(foundResponse);
        Assert.Equal(acme, found.GetProperty("items")[0].GetProperty("payerId").GetGuid());
        Assert.Equal(1, found.GetProperty("totalCount").GetInt32());

        var update = await client.PutAsJsonAsync($"/api/Payers/{acme}", new
        {
            payerName = "Acme Health", aliases = "ACME, AH", entityType = 0, status = 1, planIdsToRemove = new[] { plan },
            emails = new[] { new { emailAddress = "claims@acme.test", label = (string?)null } }
        });
        Assert.True(update.IsSuccessStatusCode, await update.Content.ReadAsStringAsync());
        var detail = await ApiFactory.DataAsync(await client.GetAsync($"/api/Payers/{acme}"));
        Assert.Equal("ACME, AH", detail.GetProperty("aliases").GetString());
        Assert.Equal(0, detail.GetProperty("plans").GetArrayLength());
        Assert.Equal("Austin", detail.GetProperty("addresses")[0].GetProperty("city").GetString());
        Assert.Equal("claims@acme.test", detail.GetProperty("emails")[0].GetProperty("emailAddress").GetString());

        // Both payers go in one bulk-delete call. The 404 that follows confirms Acme is gone, even
        // though it once had a plan linked.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/Payers/bulk-delete", new { ids = new[] { acme, zen } })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/Payers/{acme}")).StatusCode);
    }

    /// <summary>
    /// Plans that point at a payer through payerId block its deletion, and the impact endpoint
    /// lists those plans.
    /// </summary>
    [Fact]
    public async Task A_payer_with_plans_is_in_use_and_its_plan_deletion_impact_lists_them()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        var payer = await PostAsync(client, "/api/Payers", new { payerName = "Busy Payer", aliases = "", entityType = 0 });
        await PostAsync(client, "/api/Plans", new { planName = "Basic", payerId = payer });
        await PostAsync(client, "/api/Plans", new { planName = "Plus", payerId = payer });

        // Two plans reference this payer, so the delete is refused with 409 Conflict and a problem
        // detail that mentions "in use".
        var delete = await client.DeleteAsync($"/api/Payers/{payer}");
        Assert.Equal(HttpStatusCode.Conflict, delete.StatusCode);
        Assert.Contains("in use", (await delete.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("detail").GetString());

        var impact = await ApiFactory.DataAsync(await client.GetAsync($"/api/Payers/{payer}/plan-deletion-impact"));
        Assert.Equal(2, impact.GetProperty("totalPlans").GetInt32());
        Assert.Equal(new[] { "Basic", "Plus" }, impact.GetProperty("plans").EnumerateArray().Select(p => p.GetProperty("planName").GetString()));
        // A random id has no payer, so the impact endpoint answers 404 rather than an empty list.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/Payers/{Guid.NewGuid()}/plan-deletion-impact")).StatusCode);
    }

    [Fact]
    public async Task Plans_are_created_listed_detailed_updated_and_deleted()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        var payer = await PostAsync(client, "/api/Payers", new { payerName = "Plan Payer", aliases = "", entityType = 0 });
        // Linked gets a payer, a decimal copay and a category. Loose has only a state and no
        // payer, which makes it the single result of unlinkedOnly.
        var linked = await PostAsync(client, "/api/Plans", new { planName = "Linked", payerId = payer, typicalCopay = 25.5m, planCategory = 1 });
        var loose = await PostAsync(client, "/api/Plans", new { planName = "Loose", state = "TX" });
        // An unknown payerId is treated as a missing reference (404), while an empty plan name is
        // a validation failure (400).
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("/api/Plans", new { planName = "X", payerId = Guid.NewGuid() })).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/Plans", new { planName = "" })).StatusCode);

        var unlinked = await ApiFactory.DataAsync(await client.GetAsync("/api/Plans?unlinkedOnly=true"));
        Assert.Equal(new[] { loose }, unlinked.GetProperty("items").EnumerateArray().Select(p => p.GetProperty("planId").GetGuid()));
        // Combines the payerId filter with a lowercase search on payerName that still matches
        // "Plan Payer".
        var byPayer = await ApiFactory.DataAsync(await client.GetAsync($"/api/Plans?payerId={payer}&search=plan payer&searchField=payerName"));
        Assert.Equal(linked, byPayer.GetProperty("items")[0].GetProperty("planId").GetGuid());

        // The update links Loose to the payer and sets status 1. The detail read next shows
        // payerName resolved from that link.
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsJsonAsync($"/api/Plans/{loose}", new { planName = "Loose 2", payerId = payer, status = 1 })).StatusCode);
        var detail = await ApiFactory.DataAsync(await client.GetAsync($"/api/Plans/{loose}"));
        Assert.Equal("Loose 2", detail.GetProperty("planName").GetString());
        Assert.Equal("Plan Payer", detail.GetProperty("payerName").GetString());
        Assert.Equal(1, detail.GetProperty("status").GetInt32());
        // 25.5 survives the round trip as a decimal.
        Assert.Equal(25.5m, (await ApiFactory.DataAsync(await client.GetAsync($"/api/Plans/{linked}"))).GetProperty("typicalCopay").GetDecimal());

        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"/api/Plans/{linked}")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/Plans/bulk-delete", new { ids = new[] { loose } })).StatusCode);
        // Deleting Loose again gives 404, which confirms the bulk delete on the line above removed
        // it.
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"/api/Plans/{loose}")).StatusCode);
    }

    [Fact]
    public async Task Templates_download_and_imports_save_all_rows_or_none_with_row_errors()
    {
        // Each template download is opened as a workbook, and the first cell of its first sheet
        // must hold the header of the entity's name column.
        var (client, orgId, _) = await factory.CreateSignedInClientAsync();
        foreach (var (url, header) in new[] { ("/api/Payers", "Payer Name"), ("/api/Plans", "Plan Name") })
        {
            var template = await client.GetAsync(url + "/templates/import");
            using var workbook = new XLWorkbook(await template.Content.ReadAsStreamAsync());
            Assert.Equal(header, workbook.Worksheets.First().Cell(1, 1).GetString());
        }

        // Sheet writes this header as spreadsheet row 1, so data rows start at row 2. Alpha is row
        // 2, the row with a blank name and an unknown entity type is row 3, and the second Alpha
        // is row 4.
        string[] payerHeader = ["Payer Name", "Aliases", "Entity Type", "Insurance Sub Category", "Status"];
        var bad = await client.PostAsync("/api/Payers/import", ApiFactory.Sheet(payerHeader, ["Alpha", "", "Commercial", "", ""], ["", "", "Spaceship", "", ""], ["Alpha", "", "Government", "", ""]));
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        var detail = (await bad.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("detail").GetString()!;
        // Both faults of row 3 appear in one message, joined by "; ".
        Assert.Contains("Row 3: Payer Name is required; Entity Type must be one of", detail);
        // Row 4 is reported as a duplicate although neither Alpha was saved, so names are checked
        // against earlier rows in the same file.
        Assert.Contains("Row 4: Payer 'Alpha' already exists.", detail);
        // Valid row 2 was not stored either: one bad row discards the whole file.
        Assert.False(factory.WithDb(db => db.Payers.Any(p => p.OrganizationId == orgId)));

        var ok = await client.PostAsync("/api/Payers/import", ApiFactory.Sheet(payerHeader, ["Alpha", "A", "Commercial", "Medicare", "Active"], ["Beta", "", "Government", "", "Inactive"]));
        Assert.Equal(2, (await ApiFactory.DataAsync(ok)).GetProperty("rowsImported").GetInt32());

        string[] planHeader = ["Plan Name", "Payer Name", "State", "Aliases", "Plan ID Prefix", "Plan Category", "Plan Type", "Plan Product", "Plan Funding", "Typical Copay", "Typical Deductible", "Status"];
        // One row with both an unknown payer and the non-numeric copay "ten" yields both errors on
        // its row 2 line.
        var badPlan = await client.PostAsync("/api/Plans/import", ApiFactory.Sheet(planHeader, ["P1", "Nobody", "", "", "", "", "", "", "", "ten", "", ""]));
        Assert.Contains("Row 2: Payer 'Nobody' not found; Typical Copay must be a number.", (await badPlan.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("detail").GetString());
        // "alpha" is given in lowercase, and P2 has no payer at all. Both rows are accepted.
        var okPlan = await client.PostAsync("/api/Plans/import", ApiFactory.Sheet(planHeader, ["P1", "alpha", "TX", "", "", "Medicaid", "", "", "", "10", "", ""], ["P2", "", "", "", "", "", "", "", "", "", "500", ""]));
        Assert.Equal(2, (await ApiFactory.DataAsync(okPlan)).GetProperty("rowsImported").GetInt32());
        // P1 ends up linked to the payer stored as "Alpha", so the import looks up payer names
        // without regard to case.
        Assert.Equal("Alpha", factory.WithDb(db => db.Plans.Where(p => p.PlanName == "P1" && p.OrganizationId == orgId).Select(p => p.Payer!.PayerName).Single()));
    }
}
