using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using ClosedXML.Excel;

namespace MeldaLix.Api.Tests;

[Collection(ApiCollection.Name)]
public class FeeSchedulesTests(ApiFactory factory)
{
    private const string Api = "/api/FeeSchedules";

    private static Dictionary<string, object?> Schedule(string code, params (string Key, object? Value)[] set)
    {
        var body = new Dictionary<string, object?>
        {
            ["scheduleCode"] = code, ["category"] = 0, ["state"] = null, ["geoType"] = 0, ["geoCode"] = "US", ["geoName"] = "National",
            ["billingType"] = 0, ["years"] = Array.Empty<int>(), ["quarters"] = Array.Empty<int>(), ["calculationModel"] = 0,
            ["adoptFeeScheduleId"] = null, ["multiplierPct"] = 0, ["fallbackCategory"] = null, ["status"] = true
        };
        foreach (var (key, value) in set) body[key] = value;
        return body;
    }

    private static object Line(string cpt, decimal fee, string modifier = "*", string zip = "*", decimal? fee75th = null) =>
        new { zip, cptHcpcs = cpt, modifier, feeAmount = fee, rv = 1.5m, pctcIndicator = 1, fee75th };

    private static async Task<JsonElement> SendAsync(HttpClient client, HttpMethod method, string url, object? body = null, HttpStatusCode expected = HttpStatusCode.OK)
    {
        var response = await client.SendAsync(new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) });
        Assert.True(expected == response.StatusCode, $"{method} {url}: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
        return response.Content.Headers.ContentLength == 0 ? default : await ApiFactory.DataAsync(response);
    }

    private static async Task<Guid> CreateAsync(HttpClient client, string url, object body) =>
        (await SendAsync(client, HttpMethod.Post, url, body, HttpStatusCode.Created)) is var d && d.ValueKind == JsonValueKind.Object ? d.GetProperty("id").GetGuid() : d.GetGuid();

    private static MultipartFormDataContent Upload(string name, params string[][] rows)
    {
        if (name.EndsWith(".csv"))
            return new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes(string.Join("\n", rows.Select(r => string.Join(",", r))))), "file", name } };
        using var workbook = new XLWorkbook();
        var sheet = workbook.AddWorksheet("Sheet1");
        for (var r = 0; r < rows.Length; r++)
            for (var c = 0; c < rows[r].Length; c++)
                sheet.Cell(r + 1, c + 1).Value = rows[r][c];
        var stream = new MemoryStream();
        workbook.SaveAs(stream);
        return new MultipartFormDataContent { { new ByteArrayContent(stream.ToArray()), "file", name } };
    }

    private static string[] Codes(JsonElement page, string field = "scheduleCode") =>
        page.GetProperty("items").EnumerateArray().Select(i => i.GetProperty(field).GetString()!).ToArray();

    [Fact]
    public async Task Schedules_are_created_listed_searched_read_updated_cloned_and_deleted_on_both_routes()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        var tx = await CreateAsync(client, Api, Schedule("TX-PHYS", ("geoType", 1), ("state", "tx"), ("geoCode", "TX"), ("years", new[] { 2026 })));
        var nat = await CreateAsync(client, "/api/v1/fee-schedules", Schedule("NAT-ANES", ("category", 1), ("status", false)));
        await SendAsync(client, HttpMethod.Post, Api, Schedule("tx-phys"), HttpStatusCode.BadRequest);

        Assert.Equal(8, (await SendAsync(client, HttpMethod.Get, $"{Api}/lookups")).GetProperty("categories").GetArrayLength());
        Assert.Equal(2, (await SendAsync(client, HttpMethod.Get, $"{Api}/counts-by-category")).GetProperty("total").GetInt32());
        Assert.Equal(["TX-PHYS"], Codes(await SendAsync(client, HttpMethod.Get, $"{Api}?status=active&state=TX&year=2026")));
        Assert.Equal(["NAT-ANES"], Codes(await SendAsync(client, HttpMethod.Get, $"{Api}?sortBy=scheduleCode&pageSize=1")));
        Assert.Equal(["NAT-ANES"], Codes(await SendAsync(client, HttpMethod.Post, "/api/v1/fee-schedules/search", new { search = "anes" })));
        Assert.Contains("TX", (await SendAsync(client, HttpMethod.Get, "/api/v1/fee-schedules/states")).EnumerateArray().Select(s => s.GetString()));
        Assert.True((await SendAsync(client, HttpMethod.Get, "/api/v1/fee-schedules/tenants")).GetArrayLength() >= 1);

        var detail = await SendAsync(client, HttpMethod.Get, $"/api/v1/fee-schedules/{nat}");
        Assert.False(detail.GetProperty("status").GetBoolean());
        await SendAsync(client, HttpMethod.Put, $"{Api}/{nat}", Schedule("NAT-ANES", ("category", 1), ("adoptFeeScheduleId", "TX-PHYS")), HttpStatusCode.NoContent);
        Assert.Equal(["NAT-ANES"], (await SendAsync(client, HttpMethod.Get, $"{Api}/{tx}")).GetProperty("adoptedBy").EnumerateArray().Select(s => s.GetString()));
        await SendAsync(client, HttpMethod.Get, $"{Api}/{Guid.NewGuid()}", expected: HttpStatusCode.NotFound);

        await CreateAsync(client, $"{Api}/{tx}/lines", Line("99213", 100));
        var clone = await SendAsync(client, HttpMethod.Post, $"/api/v1/fee-schedules/{tx}/clone", null, HttpStatusCode.Created);
        Assert.Equal("TX-PHYS-COPY", clone.GetProperty("scheduleCode").GetString());
        var copy = await SendAsync(client, HttpMethod.Get, $"{Api}/{clone.GetProperty("id").GetGuid()}");
        Assert.Equal((5m, 1), (copy.GetProperty("multiplierPct").GetDecimal(), copy.GetProperty("lineCount").GetInt32()));
        var preview = await SendAsync(client, HttpMethod.Get, $"/api/v1/fee-schedules/{tx}/print-preview");
        Assert.Equal("99213", preview.GetProperty("lines")[0].GetProperty("cptHcpcs").GetString());
        await SendAsync(client, HttpMethod.Post, $"/api/v1/fee-schedules/{Guid.NewGuid()}/clone", null, HttpStatusCode.NotFound);

        await SendAsync(client, HttpMethod.Delete, $"{Api}/{tx}", expected: HttpStatusCode.Conflict);
        await SendAsync(client, HttpMethod.Delete, $"/api/v1/fee-schedules/{nat}", expected: HttpStatusCode.NoContent);
        await SendAsync(client, HttpMethod.Post, $"{Api}/bulk-delete", new { ids = new[] { tx, clone.GetProperty("id").GetGuid() } });
        Assert.Equal(0, (await SendAsync(client, HttpMethod.Get, Api)).GetProperty("totalCount").GetInt32());
        await SendAsync(client, HttpMethod.Delete, $"{Api}/{tx}", expected: HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task Lines_are_added_updated_searched_imported_and_deleted_and_schedules_import_from_the_template()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        var id = await CreateAsync(client, Api, Schedule("LINES"));
        var line = await CreateAsync(client, $"{Api}/{id}/lines", Line("99213", 100));
        await CreateAsync(client, $"/api/v1/fee-schedules/{id}/lines", Line("99214", 150, "26"));
        await SendAsync(client, HttpMethod.Post, $"{Api}/{id}/lines", Line(" ", 1), HttpStatusCode.BadRequest);
        await SendAsync(client, HttpMethod.Post, $"{Api}/{id}/lines", Line("99213", 1), HttpStatusCode.BadRequest);
        await SendAsync(client, HttpMethod.Post, $"{Api}/{Guid.NewGuid()}/lines", Line("99213", 1), HttpStatusCode.NotFound);
        await SendAsync(client, HttpMethod.Put, $"{Api}/lines/{line}", Line("99213", 110, zip: "750"), HttpStatusCode.NoContent);
        Assert.Equal(["99213"], Codes(await SendAsync(client, HttpMethod.Get, $"{Api}/{id}/lines?search=9921&pageSize=1"), "cptHcpcs"));
        Assert.Equal(["99214"], Codes(await SendAsync(client, HttpMethod.Post, "/api/v1/fee-schedules/lines/search", new { modifier = "26" }), "cptHcpcs"));

        var template = await client.GetAsync($"{Api}/templates/lines?templateType=1");
        Assert.Contains("Percentile", template.Content.Headers.ContentDisposition!.ToString());
        string[] header = ["CPT/HCPCS", "Modifier", "Zip", "Fee Amount", "75th"];
        var bad = await client.PostAsync($"{Api}/{id}/lines/import", Upload("l.xlsx", header, ["99215", "", "", "abc", ""]));
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        Assert.Contains("Row 2: Fee Amount must be a number", await bad.Content.ReadAsStringAsync());
        var ok = await client.PostAsync($"{Api}/{id}/lines/import", Upload("l.csv", header, ["99215", "", "", "200", "250"], ["99213", "", "750", "120", ""]));
        Assert.Equal(2, (await ApiFactory.DataAsync(ok)).GetProperty("rowsImported").GetInt32());
        var lines = await SendAsync(client, HttpMethod.Get, $"{Api}/{id}/lines");
        Assert.Equal(3, lines.GetProperty("totalCount").GetInt32());
        Assert.Equal(120m, lines.GetProperty("items")[0].GetProperty("feeAmount").GetDecimal());
        await SendAsync(client, HttpMethod.Delete, $"{Api}/lines/{line}", expected: HttpStatusCode.NoContent);
        await SendAsync(client, HttpMethod.Delete, $"{Api}/lines/{line}", expected: HttpStatusCode.NotFound);

        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"{Api}/templates/import")).StatusCode);
        string[] cols = ["Schedule Code", "Category", "State", "Geo Type", "Geo Code", "Geo Name", "Billing Type", "Years", "Quarters",
            "Calculation Model", "Adopt Fee Schedule Id", "Multiplier Pct", "Fallback Category", "Status", "Source", "Notes"];
        string[] row = ["IMP-1", "Clinical Lab", "TX", "State", "TX", "Texas", "Institutional", "2025, 2026", "1,2", "Fixed", "LINES", "5", "", "Inactive", "CMS", ""];
        var badImport = await client.PostAsync($"{Api}/import", Upload("s.xlsx", cols, row, ["IMP-2", "Nope", "", "National", "US", "US", "", "", "", "", "", "", "", "", "", ""]));
        Assert.Equal(HttpStatusCode.BadRequest, badImport.StatusCode);
        Assert.Contains("Row 3: Category 'Nope' is not valid", await badImport.Content.ReadAsStringAsync());
        var okImport = await client.PostAsync($"{Api}/import", Upload("s.xlsx", cols, row));
        Assert.True(okImport.IsSuccessStatusCode, await okImport.Content.ReadAsStringAsync());
        var imported = await SendAsync(client, HttpMethod.Get, $"{Api}?filterScheduleCode=IMP");
        Assert.Equal(2, imported.GetProperty("items")[0].GetProperty("category").GetInt32());
    }

    [Fact]
    public async Task Selection_prefers_the_most_specific_geography_and_fees_come_from_lines_adoption_or_fallback()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        await CreateAsync(client, "/api/ZipGeoMappings", new { fsCategory = 2, state = "TX", zip = "75001", year = 2026, geoCode = "0099", caseMixGroupCode = (string?)null, description = "Dallas" });
        var nat = await CreateAsync(client, Api, Schedule("PHYS-NAT"));
        await CreateAsync(client, $"{Api}/{nat}/lines", Line("99213", 100));
        var loc = await CreateAsync(client, Api, Schedule("PHYS-LOC", ("geoType", 2), ("state", "TX"), ("geoCode", "0099"), ("calculationModel", 4), ("years", new[] { 2026 })));
        await CreateAsync(client, $"{Api}/{loc}/lines", Line("99213", 120, fee75th: 150));
        var adopt = await CreateAsync(client, Api, Schedule("ANES", ("category", 1), ("adoptFeeScheduleId", "phys-nat"), ("multiplierPct", -10)));
        var fallback = await CreateAsync(client, Api, Schedule("ASC", ("category", 4), ("fallbackCategory", 0)));

        var selected = await SendAsync(client, HttpMethod.Post, $"{Api}/selection", new { category = 0, zip = "75001", dateOfService = "2026-03-01", cptHcpcs = "99213", units = 2 });
        Assert.Equal(("PHYS-LOC", "Locality", "0099"), (selected.GetProperty("scheduleCode").GetString(), selected.GetProperty("matchedOn").GetString(), selected.GetProperty("mappedGeoCode").GetString()));
        Assert.Equal(300m, selected.GetProperty("fee").GetProperty("totalFee").GetDecimal());
        Assert.Equal("PHYS-NAT", (await SendAsync(client, HttpMethod.Post, $"{Api}/selection", new { category = 0, zip = "10001", year = 2026 })).GetProperty("scheduleCode").GetString());
        await SendAsync(client, HttpMethod.Post, $"{Api}/selection", new { category = 6, zip = "75001" }, HttpStatusCode.NotFound);

        var adopted = await SendAsync(client, HttpMethod.Get, $"{Api}/selection/cpt-fee?feeScheduleId={adopt}&cptHcpcs=99213&units=3");
        Assert.Equal(("Adopted", 90m, 270m), (adopted.GetProperty("source").GetString(), adopted.GetProperty("unitFee").GetDecimal(), adopted.GetProperty("totalFee").GetDecimal()));
        var fell = await SendAsync(client, HttpMethod.Get, $"{Api}/selection/cpt-fee?feeScheduleId={fallback}&cptHcpcs=99213&zip=75001");
        Assert.Equal(("Fallback", "PHYS-LOC", 150m), (fell.GetProperty("source").GetString(), fell.GetProperty("sourceScheduleCode").GetString(), fell.GetProperty("unitFee").GetDecimal()));
        Assert.False((await SendAsync(client, HttpMethod.Get, $"{Api}/selection/cpt-fee?feeScheduleId={nat}&cptHcpcs=00001")).GetProperty("found").GetBoolean());
        await SendAsync(client, HttpMethod.Get, $"{Api}/selection/cpt-fee?feeScheduleId={Guid.NewGuid()}&cptHcpcs=99213", expected: HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task Zip_geo_mappings_are_maintained_listed_and_imported_per_category()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        const string url = "/api/ZipGeoMappings";
        Assert.Equal(3, (await SendAsync(client, HttpMethod.Get, $"{url}/lookups")).GetProperty("fsCategoryItems").GetArrayLength());
        var body = new { fsCategory = 0, state = "ny", zip = "10001", year = 2026, geoCode = "35614", caseMixGroupCode = "A1", description = "NYC", isActive = true };
        var id = await CreateAsync(client, url, body);
        await SendAsync(client, HttpMethod.Post, url, body, HttpStatusCode.BadRequest);
        await SendAsync(client, HttpMethod.Put, $"{url}/{id}", body with { description = "Manhattan" }, HttpStatusCode.NoContent);
        Assert.Equal(("NY", "Manhattan"), (await SendAsync(client, HttpMethod.Get, $"{url}/{id}")) is var m ? (m.GetProperty("state").GetString(), m.GetProperty("description").GetString()) : default);

        var template = await client.GetAsync($"{url}/templates?fsCategory=2");
        Assert.Contains("Clinical", template.Content.Headers.ContentDisposition!.FileName);
        string[] header = ["State", "Zip", "Year", "Locality Code", "Description", "Active"];
        var bad = await client.PostAsync($"{url}/import?fsCategory=2", Upload("z.xlsx", header, ["TX", "7500", "2026", "", "", "maybe"]));
        Assert.Equal(HttpStatusCode.BadRequest, bad.StatusCode);
        Assert.Contains("Row 2: Geo Code is required", await bad.Content.ReadAsStringAsync());
        var ok = await client.PostAsync($"{url}/import?fsCategory=2", Upload("z.xlsx", header, ["TX", "75001", "2026", "0099", "Dallas", "Yes"], ["ma", "2108", "2026", "01", "", "No"]));
        Assert.True(ok.IsSuccessStatusCode, await ok.Content.ReadAsStringAsync());

        var page = await SendAsync(client, HttpMethod.Get, $"{url}?fsCategory=2&sortBy=zip&sortOrder=desc");
        Assert.Equal(["75001", "02108"], Codes(page, "zip"));
        Assert.Equal(["02108"], Codes(await SendAsync(client, HttpMethod.Get, $"{url}?active=false&filterStateZip=ma"), "zip"));
        Assert.Equal(["10001"], Codes(await SendAsync(client, HttpMethod.Get, $"{url}?search=manhattan"), "zip"));
        await SendAsync(client, HttpMethod.Post, $"{url}/bulk-delete", new { ids = page.GetProperty("items").EnumerateArray().Select(i => i.GetProperty("id").GetGuid()) });
        await SendAsync(client, HttpMethod.Delete, $"{url}/{id}", expected: HttpStatusCode.NoContent);
        await SendAsync(client, HttpMethod.Get, $"{url}/{id}", expected: HttpStatusCode.NotFound);
        Assert.Equal(0, (await SendAsync(client, HttpMethod.Get, url)).GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task An_entity_has_one_fee_schedule_set_by_percent_or_custom_lines()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        var entity = (await SendAsync(client, HttpMethod.Post, "/api/Entities", new { legalName = "Fee Clinic", taxId = "123456789", type = 2, specialties = new[] { 1 } }, HttpStatusCode.Created)).GetGuid();
        var url = $"/api/entities/{entity}/fee-schedule";
        Assert.Equal(["Fee Clinic"], (await SendAsync(client, HttpMethod.Get, "/api/entities/fee-schedules/available-entities")).EnumerateArray().Select(e => e.GetProperty("name").GetString()));
        await SendAsync(client, HttpMethod.Get, url, expected: HttpStatusCode.NotFound);

        MultipartFormDataContent Form(int billable, string? percent, bool failIfExists, string? csv = null)
        {
            var form = new MultipartFormDataContent
            {
                { new StringContent(billable.ToString()), "billableCommercialInStrategy" }, { new StringContent("0"), "expectedCommercialInStrategy" },
                { new StringContent("150"), "expectedMedicarePercent" }, { new StringContent(failIfExists.ToString()), "failIfExists" }
            };
            if (percent != null) form.Add(new StringContent(percent), "billableMedicarePercent");
            if (csv != null) form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(csv)), "billableCustomFile", "custom.csv");
            return form;
        }
        var first = await client.PutAsync(url, Form(0, "120", true));
        Assert.True(first.IsSuccessStatusCode, await first.Content.ReadAsStringAsync());
        var failed = await client.PutAsync(url, Form(0, "120", true));
        Assert.Contains("already exists", await failed.Content.ReadAsStringAsync());
        Assert.Contains("Billable custom file is required", await (await client.PutAsync(url, Form(1, null, false))).Content.ReadAsStringAsync());
        var template = await (await client.GetAsync("/api/entities/fee-schedules/custom-template")).Content.ReadAsStringAsync();
        Assert.StartsWith("payerName,placeOfServiceId,serviceTypeCodes", template);
        Assert.Contains("Row 2: amountCharged must be a number", await (await client.PutAsync(url, Form(1, null, false, template + "Aetna,11,1|2,x,80,"))).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, (await client.PutAsync(url, Form(1, null, false, template + "Aetna,11,1|2,100,80,note"))).StatusCode);

        var schedule = await SendAsync(client, HttpMethod.Get, url);
        Assert.Equal((1, 1, 150m), (schedule.GetProperty("billableCommercialInStrategy").GetInt32(), schedule.GetProperty("billableCustomLineCount").GetInt32(), schedule.GetProperty("expectedMedicarePercent").GetDecimal()));
        var lines = await SendAsync(client, HttpMethod.Get, $"{url}/custom-lines/0");
        Assert.Equal(["1", "2"], lines[0].GetProperty("serviceTypeCodes").EnumerateArray().Select(c => c.GetString()));
        Assert.Equal(["Fee Clinic"], Codes(await SendAsync(client, HttpMethod.Get, "/api/entities/fee-schedules?search=fee&sortBy=EntityName&filterBillableStrategy=1"), "entityName"));
        Assert.Equal(0, (await SendAsync(client, HttpMethod.Get, "/api/entities/fee-schedules/available-entities")).GetArrayLength());
        await SendAsync(client, HttpMethod.Delete, url);
        await SendAsync(client, HttpMethod.Delete, url, expected: HttpStatusCode.NotFound);
        await SendAsync(client, HttpMethod.Get, $"{url}/custom-lines/1", expected: HttpStatusCode.NotFound);
    }
}
