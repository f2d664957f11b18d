/*
 * Drives each code-set controller through the same HTTP round trip: create, duplicate rejection,
 * sorted, searched and filtered listing, detail, update, single and bulk delete, then an import
 * built from that controller's own downloaded template. The Sets rows supply each controller's
 * URL, sort key, search term, two create bodies and one import row, so one theory body covers
 * every controller. The helpers check the status before reading the payload that
 * ApiFactory.DataAsync returns, and put the response text in the failure message. A second test
 * sends a faulty CPT/HCPCS sheet and bad create bodies. It checks that each faulty row is named,
 * that nothing is saved, and that validation errors come back keyed by property name.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using ClosedXML.Excel;

namespace MeldaLix.Api.Tests;

[Collection(ApiCollection.Name)]
public class CodeSetsTests(ApiFactory factory)
{
    /// <summary>Per controller: two create bodies (the first sorts first by sortKey, the second holds term), and an import row by column.</summary>
    public static TheoryData<string, string, string, object, object, string> Sets => new()
    {
        { "/api/CptHcpcsCodes", "code", "ambul", new { code = "99213", codeType = "Cpt", shortDescription = "Office visit", effectiveStartDate = "2026-01-01" },
            new { code = "A0428", codeType = "Hcpcs", shortDescription = "Ambulance", isAddOn = true }, "Code=99214|Code Type=cpt|Short Description=Visit|Is Add On=No" },
        { "/api/IcdCodes", "code", "asthma", new { code = "E11.9", description = "Diabetes", version = "ICD-10" },
            new { code = "J45", description = "Asthma", version = "ICD-10", isBillable = true }, "Code=I10|Description=Hypertension|Version=ICD-10|Is Billable=Yes" },
        { "/api/NdcCodes", "ndcCodeValue", "vial", new { ndcCodeValue = "0002-1433-80", description = "Pen" },
            new { ndcCodeValue = "0409-4888-02", description = "Saline", packageSize = "10 mL vial" }, "Ndc Code Value=0003-0293-20|Description=Tablet|Effective Start Date=2026-02-01" },
        { "/api/Modifiers", "modifierCode", "bilateral", new { modifierCode = "25", description = "Separate E/M" },
            new { modifierCode = "50", description = "Bilateral procedure", modifierType = "Pricing" }, "Modifier Code=59|Description=Distinct|Modifier Type=Informational" },
        { "/api/addon-codes", "code", "each additional", new { code = "11045", codeType = "Cpt", shortDescription = "Debridement add-on" },
            new { code = "99292", shortDescription = "Critical care, each additional 30 min" }, "Code=15003|Code Type=Cpt|Short Description=Graft add-on" },
        { "/api/BundlingReductionRules", "primaryCptCode", "mppr", new { primaryCptCode = "11042", secondaryCptCode = "11045", ruleType = "Bundling" },
            new { primaryCptCode = "29881", secondaryCptCode = "29880", ruleType = "Reduction", reductionPercent = 50, description = "MPPR" }, "Primary Cpt Code=99213|Secondary Cpt Code=36415|Rule Type=Bundling" },
        { "/api/ProcedureGroupingRules", "groupCode", "imaging", new { groupCode = "G1", groupName = "Surgery", cptHcpcsCode = "11042" },
            new { groupCode = "G2", groupName = "Imaging", cptHcpcsCode = "70450" }, "Group Code=G3|Group Name=Labs|Cpt Hcpcs Code=80053" },
        { "/api/ApplicabilityRules", "displayName", "state", new { displayName = "Commercial contracted", payerCategory = "Commercial" },
            new { displayName = "Medicaid state fee", payerCategory = "Medicaid", responsiblePlanType = 3, feeScheduleApplied = "Medicaid" }, "Display Name=Other U&C|Payer Category=Other|Fee Schedule Applied=Usual and Customary" },
    };

    [Theory]
    [MemberData(nameof(Sets))]
    public async Task Each_code_set_is_created_listed_detailed_updated_deleted_and_imported(string url, string sortKey, string term, object first, object second, string importRow)
    {
        // The steps share one fresh signed-in client and run in order, and later counts rely on
        // it. For example, totalCount is 0 once both records made here are deleted, so this client
        // must see no records from other tests.
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        var a = await CreateAsync(client, url, first);
        var b = await CreateAsync(client, url, second);
        // Posting the first body a second time must fail with 400, because its key value is
        // already taken by the record just created.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync(url, first)).StatusCode);

        // Sorting ascending by sortKey must return first and then second, e.g. "99213" before
        // "A0428" for CPT/HCPCS. Sorting descending must return the same pair reversed.
        Assert.Equal(new[] { a, b }, Ids(await ListAsync(client, $"{url}?sortBy={sortKey}&sortOrder=asc")));
        Assert.Equal(new[] { b, a }, Ids(await ListAsync(client, $"{url}?sortBy={sortKey}&sortOrder=desc")));
        // term matches only the second body, e.g. "ambul" matches "Ambulance" and not "Office
        // visit", so the search must return just that id.
        Assert.Equal(new[] { b }, Ids(await ListAsync(client, $"{url}?search={Uri.EscapeDataString(term)}&pageSize=5")));

        var detail = await client.GetAsync($"{url}/{a}");
        Assert.Equal(a, (await ApiFactory.DataAsync(detail)).GetProperty("id").GetGuid());
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{url}/{Guid.NewGuid()}")).StatusCode);

        // The anonymous create body is serialized and read back into a dictionary, so isActive can
        // be added while every other field keeps its created value.
        var changed = JsonSerializer.SerializeToElement(first).Deserialize<Dictionary<string, object>>()!;
        changed["isActive"] = false;
        Assert.Equal(HttpStatusCode.NoContent, (await client.PutAsJsonAsync($"{url}/{a}", changed)).StatusCode);
        // Only the updated record is inactive, so the isActive=false filter must return its id
        // alone.
        Assert.Equal(new[] { a }, Ids(await ListAsync(client, $"{url}?isActive=false")));
        Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync($"{url}/{Guid.NewGuid()}", changed)).StatusCode);

        Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"{url}/{a}")).StatusCode);
        // Deleting the same id a second time gives 404. Bulk deleting an id that was already
        // removed must not return a success status.
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"{url}/{a}")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync($"{url}/bulk-delete", new { ids = new[] { b } })).StatusCode);
        Assert.False((await client.PostAsJsonAsync($"{url}/bulk-delete", new { ids = new[] { b } })).IsSuccessStatusCode);
        Assert.Equal(0, (await ListAsync(client, url)).GetProperty("totalCount").GetInt32());

        var template = await client.GetAsync($"{url}/templates/import");
        using var workbook = new XLWorkbook(await template.Content.ReadAsStreamAsync());
        // The first row of the template's first sheet is taken as the header. importRow has the
        // form "Column=Value|Column=Value" and becomes a map from column to value.
        var header = workbook.Worksheet(1).Row(1).CellsUsed().Select(c => c.GetString()).ToArray();
        var cells = importRow.Split('|').Select(p => p.Split('=')).ToDictionary(p => p[0], p => p[1]);
        // Every column that importRow names must appear in the template header, otherwise its
        // value would never reach the sheet.
        Assert.Empty(cells.Keys.Except(header));
        // The data row follows the header's column order and leaves a cell empty for each column
        // that importRow does not name.
        var import = await client.PostAsync($"{url}/import", Sheet(header, header.Select(h => cells.GetValueOrDefault(h, "")).ToArray()));
        Assert.True(import.IsSuccessStatusCode, await import.Content.ReadAsStringAsync());
        Assert.Equal(1, (await ApiFactory.DataAsync(import)).GetProperty("rowsImported").GetInt32());
        // Both earlier records were deleted, so the one imported row must be the only record
        // listed.
        Assert.Equal(1, (await ListAsync(client, url)).GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task Imports_report_each_faulty_row_and_save_nothing_and_rules_hold_on_create()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        string[] header = ["Code", "Code Type", "Short Description", "Long Description", "Is Add On", "Effective Start Date", "Effective End Date", "Is Active"];
        // Sheet rows are numbered from 2, after the header. Row 2 is valid, and Row 5 repeats Row
        // 2's code inside the same file.
        var bad = await client.PostAsync("/api/CptHcpcsCodes/import", Sheet(header,
            ["99213", "Cpt", "Visit", "", "", "2026-01-01", "2026-12-31", ""],
            ["99214", "Lab", "", "", "maybe", "", "", ""],
            ["99215", "Cpt", "", "", "", "2026-05-01", "2026-04-01", "No"],
            ["99213", "Hcpcs", "Again", "", "", "", "", ""]));
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        var detail = (await bad.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("detail").GetString()!;
        // A row's problems are joined into one sentence with "; " in the order shown. Row 4 fails
        // its date check because 2026-04-01 is before 2026-05-01.
        Assert.Contains("Row 3: Code Type 'Lab' is not valid; Is Add On 'maybe' is not valid; Short Description is required.", detail);
        Assert.Contains("Row 4: Short Description is required; Effective End Date must be on or after the Effective Start Date.", detail);
        Assert.Contains("Row 5: A record with Code '99213' already exists.", detail);
        Assert.DoesNotContain("Row 2", detail);
        // The file had faulty rows, so not even the valid Row 2 is saved.
        Assert.Equal(0, (await ListAsync(client, "/api/CptHcpcsCodes")).GetProperty("totalCount").GetInt32());

        // Using the same primary and secondary code, and a Reduction rule with no
        // reductionPercent, must each produce an error keyed by its PascalCase property name.
        var reduction = await client.PostAsJsonAsync("/api/BundlingReductionRules", new { primaryCptCode = "1", secondaryCptCode = "1", ruleType = "Reduction" });
        var errors = (await reduction.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("errors");
        Assert.True(errors.TryGetProperty("SecondaryCptCode", out _) && errors.TryGetProperty("ReductionPercent", out _), errors.ToString());
        // A code made only of whitespace counts as missing and gives 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/IcdCodes", new { code = " ", description = "x" })).StatusCode);
    }

    /// <summary>
    /// Requires 201 and reads the payload as the bare new id.
    /// </summary>
    private static async Task<Guid> CreateAsync(HttpClient client, string url, object body)
    {
        var response = await client.PostAsJsonAsync(url, body);
        Assert.True(response.StatusCode == HttpStatusCode.Created, await response.Content.ReadAsStringAsync());
        return (await ApiFactory.DataAsync(response)).GetGuid();
    }

    /// <summary>
    /// Accepts any success status and returns the page payload, which holds items and totalCount.
    /// </summary>
    private static async Task<JsonElement> ListAsync(HttpClient client, string url)
    {
        var response = await client.GetAsync(url);
        Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
        return await ApiFactory.DataAsync(response);
    }

    /// <summary>
    /// Collects the ids of a page's items in list order, so the result can be compared with an
    /// expected id sequence, order included.
    /// </summary>
    private static Guid[] Ids(JsonElement list) => list.GetProperty("items").EnumerateArray().Select(i => i.GetProperty("id").GetGuid()).ToArray();

    /// <summary>
    /// Puts the header ahead of the data rows and hands them to ApiFactory.Sheet, which builds the
    /// multipart upload.
    /// </summary>
    private static MultipartFormDataContent Sheet(string[] header, params string[][] rows) => ApiFactory.Sheet([header, .. rows]);
}
