/*
 * Covers fee schedules on both the /api/FeeSchedules and /api/v1/fee-schedules routes, which the
 * tests use interchangeably on the same records. It also covers schedule lines, ZIP-to-geo
 * mappings, schedule selection and fee lookup, and the per-entity fee schedule. Schedule and Line
 * build request bodies from defaults that each test overrides. Every call goes through Send, which
 * asserts the expected status and puts the method, URL and response text in the failure message.
 * Values and Codes flatten JSON into strings, so several fields or items are compared in one
 * assertion. Text renders status, content disposition and body, so file names and import errors
 * can be matched as text.
 */
using Code = System.Net.HttpStatusCode;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using ClosedXML.Excel;

namespace MeldaLix.Api.Tests;

[Collection(ApiCollection.Name)]
public class FeeSchedulesTests(ApiFactory factory)
{
    private const string Api = "/api/FeeSchedules", V1 = "/api/v1/fee-schedules";

    /// <summary>
    /// The default body is a US-wide, active schedule with no years or quarters. Each (Key, Value)
    /// pair replaces or adds one field, e.g. ("status", false) makes the schedule inactive.
    /// </summary>
    private static Dictionary<string, object?> Schedule(string code, params (string Key, object? Value)[] set)
    {
        var body = new Dictionary<string, object?> { ["scheduleCode"] = code, ["geoCode"] = "US", ["geoName"] = "US", ["years"] = Array.Empty<int>(), ["quarters"] = Array.Empty<int>(), ["status"] = true };
        foreach (var (key, value) in set) body[key] = value;
        return body;
    }

    /// <summary>
    /// Modifier and zip default to "*". A second line with the same code and these defaults is
    /// rejected as a duplicate further down.
    /// </summary>
    private static object Line(string cpt, decimal fee, string modifier = "*", string zip = "*", decimal? fee75th = null) =>
        new { zip, cptHcpcs = cpt, modifier, feeAmount = fee, fee75th };

    private static Task<JsonElement> Get(HttpClient c, string url, Code expected = Code.OK) => Send(c, HttpMethod.Get, url, null, expected);
    private static Task<JsonElement> Post(HttpClient c, string url, object? body, Code expected = Code.OK) => Send(c, HttpMethod.Post, url, body, expected);
    /// <summary>
    /// A PUT always expects 204.
    /// </summary>
    private static Task<JsonElement> Put(HttpClient c, string url, object body) => Send(c, HttpMethod.Put, url, body, Code.NoContent);
    private static Task<JsonElement> Delete(HttpClient c, string url, Code expected = Code.NoContent) => Send(c, HttpMethod.Delete, url, null, expected);

    private static async Task<JsonElement> Send(HttpClient c, HttpMethod method, string url, object? body, Code expected)
    {
        // The request gets content only when body is non-null, so a clone without a body sends no
        // content.
        var r = await c.SendAsync(new HttpRequestMessage(method, url) { Content = body == null ? null : JsonContent.Create(body) });
        Assert.True(expected == r.StatusCode, $"{method} {url}: {await Text(Task.FromResult(r))}");
        // An empty response returns a default JsonElement, whose ValueKind is Undefined, instead
        // of trying to read a payload.
        return r.Content.Headers.ContentLength == 0 ? default : await ApiFactory.DataAsync(r);
    }

    /// <summary>
    /// The created payload is either an object carrying an id or the bare id, and both shapes are
    /// turned into a Guid.
    /// </summary>
    private static async Task<Guid> Create(HttpClient c, string url, object body) =>
        (await Post(c, url, body, Code.Created)) is var d && d.ValueKind == JsonValueKind.Object ? d.GetProperty("id").GetGuid() : d.GetGuid();

    /// <summary>
    /// Accepts either a bare array or a page with items. ToString turns numbers and arrays into
    /// text, e.g. a fee of 120 becomes "120".
    /// </summary>
    private static string[] Codes(JsonElement page, string field = "scheduleCode") =>
        (page.ValueKind == JsonValueKind.Array ? page : page.GetProperty("items")).EnumerateArray().Select(i => i.GetProperty(field).ToString()).ToArray();

    /// <summary>
    /// Produces "status disposition body". The status comes first so that patterns such as "^400
    /// .*Row 2" can anchor on it.
    /// </summary>
    private static async Task<string> Text(Task<HttpResponseMessage> task) =>
        await task is var r ? $"{(int)r.StatusCode} {r.Content.Headers.ContentDisposition} {await r.Content.ReadAsStringAsync()}" : "";

    /// <summary>
    /// Joins the named fields with "|", e.g. "PHYS-LOC|Locality|0099".
    /// </summary>
    private static string Values(JsonElement e, params string[] names) => string.Join("|", names.Select(n => e.GetProperty(n).ToString()));

    [Fact]
    public async Task Schedules_are_maintained_listed_cloned_and_previewed_on_both_routes()
    {
        var (c, _, _) = await factory.CreateSignedInClientAsync();
        var tx = await Create(c, Api, Schedule("TX-PHYS", ("geoType", 1), ("state", "tx"), ("geoCode", "TX"), ("years", new[] { 2026 })));
        var nat = await Create(c, V1, Schedule("NAT-ANES", ("category", 1), ("status", false)));
        // Schedule codes are unique without regard to case, so "tx-phys" clashes with TX-PHYS.
        await Post(c, Api, Schedule("tx-phys"), Code.BadRequest);

        Assert.Equal(8, (await Get(c, $"{Api}/lookups")).GetProperty("categories").GetArrayLength());
        Assert.Equal("2", Values(await Get(c, $"{Api}/counts-by-category"), "total"));
        // The state was sent as "tx" and still matches state=TX. NAT-ANES drops out because it is
        // inactive.
        Assert.Equal(["TX-PHYS"], Codes(await Get(c, $"{Api}?status=active&state=TX&year=2026")));
        // Sorted by scheduleCode, NAT-ANES comes before TX-PHYS, and the page size of 1 keeps it
        // alone on the page.
        Assert.Equal(["NAT-ANES"], Codes(await Get(c, $"{Api}?sortBy=scheduleCode&pageSize=1")));
        Assert.Equal(["NAT-ANES"], Codes(await Post(c, V1 + "/search", new { search = "anes" })));
        Assert.Contains("\"TX\"", (await Get(c, V1 + "/states")).ToString());
        // The tenants list only has to answer 200.
        await Get(c, V1 + "/tenants");

        Assert.Equal("False", Values(await Get(c, $"{V1}/{nat}"), "status"));
        // The adoption is given by schedule code. Afterwards TX-PHYS lists NAT-ANES in adoptedBy.
        await Put(c, $"{Api}/{nat}", Schedule("NAT-ANES", ("category", 1), ("adoptFeeScheduleId", "TX-PHYS")));
        Assert.Equal("[\"NAT-ANES\"]", Values(await Get(c, $"{Api}/{tx}"), "adoptedBy"));
        await Get(c, $"{Api}/{Guid.NewGuid()}", Code.NotFound);

        await Create(c, $"{Api}/{tx}/lines", Line("99213", 100));
        // A clone without a body gets the code with "-COPY" added. The test expects multiplierPct
        // 5.0000 and one line, copied from the line added just before.
        var clone = await Post(c, $"{V1}/{tx}/clone", null, Code.Created);
        Assert.Equal("TX-PHYS-COPY|5.0000|1", Values(await Get(c, $"{Api}/{clone.GetProperty("id")}"), "scheduleCode", "multiplierPct", "lineCount"));
        // A clone with a body takes its code, geography and years from that body. The test expects
        // category 0, inactive status, a zero multiplier and state TX.
        var bodyClone = await Post(c, $"{Api}/{tx}/clone", new { scheduleCode = "TX-BODY", geoCode = "TX", geoName = "Texas", years = new[] { 2027 }, quarters = Array.Empty<int>() }, Code.Created);
        Assert.Equal("0|False|0.0000|[2027]|TX", Values(await Get(c, $"{Api}/{bodyClone.GetProperty("id")}"), "category", "status", "multiplierPct", "years", "state"));
        Assert.Equal(["99213"], Codes((await Get(c, $"{V1}/{tx}/print-preview")).GetProperty("lines"), "cptHcpcs"));

        // At this point, while NAT-ANES adopts TX-PHYS, deleting TX-PHYS is refused with 409.
        // After NAT-ANES is deleted, the bulk delete of TX-PHYS and both clones succeeds.
        // Repeating it for TX-PHYS alone gives 400.
        await Delete(c, $"{Api}/{tx}", Code.Conflict);
        await Delete(c, $"{V1}/{nat}");
        await Post(c, $"{Api}/bulk-delete", new { ids = new[] { tx, clone.GetProperty("id").GetGuid(), bodyClone.GetProperty("id").GetGuid() } });
        await Post(c, $"{Api}/bulk-delete", new { ids = new[] { tx } }, Code.BadRequest);
        Assert.Equal("0", Values(await Get(c, Api), "totalCount"));
    }

    [Fact]
    public async Task Lines_are_maintained_and_imported_and_schedules_import_from_the_template()
    {
        var (c, _, _) = await factory.CreateSignedInClientAsync();
        var id = await Create(c, Api, Schedule("LINES"));
        var line = await Create(c, $"{Api}/{id}/lines", Line("99213", 100));
        await Create(c, $"{V1}/{id}/lines", Line("99214", 150, "26"));
        // A blank CPT/HCPCS code and a second 99213 with the default modifier and zip both give
        // 400. An unknown schedule id gives 404.
        await Post(c, $"{Api}/{id}/lines", Line(" ", 1), Code.BadRequest);
        await Post(c, $"{Api}/{id}/lines", Line("99213", 1), Code.BadRequest);
        await Post(c, $"{Api}/{Guid.NewGuid()}/lines", Line("99213", 1), Code.NotFound);
        // The update moves the first 99213 line to zip "750" at a fee of 110.
        await Put(c, $"{Api}/lines/{line}", Line("99213", 110, zip: "750"));
        Assert.Equal(["99214"], Codes(await Post(c, V1 + "/lines/search", new { modifier = "26" }), "cptHcpcs"));

        // templateType=1 returns a file whose name contains Percentile_Template, which shows in
        // the content disposition rendered by Text.
        Assert.Contains("Percentile_Template", await Text(c.GetAsync($"{Api}/templates/lines?templateType=1")));
        string[] header = ["CPT/HCPCS", "Modifier", "Zip", "Fee Amount", "75th"];
        // A non-numeric Fee Amount fails the whole import at Row 2, the first row after the
        // header.
        Assert.Matches("^400 .*Row 2: Fee Amount must be a number", await Text(c.PostAsync($"{Api}/{id}/lines/import", ApiFactory.Sheet(header, ["99215", "", "", "abc", ""]))));
        // The 99213 row for zip 750 matches the existing line instead of adding one. The fees read
        // 120, 150 and 200, and the original line id is still there to delete below.
        Assert.StartsWith("200", await Text(c.PostAsync($"{Api}/{id}/lines/import", ApiFactory.Sheet(header, ["99215", "", "", "200", "250"], ["99213", "", "750", "120", ""]))));
        Assert.Equal(["120", "150", "200"], Codes(await Get(c, $"{Api}/{id}/lines"), "feeAmount"));
        await Delete(c, $"{Api}/lines/{line}");
        await Delete(c, $"{Api}/lines/{line}", Code.NotFound);

        Assert.Contains("FeeSchedules_Import_Template", await Text(c.GetAsync($"{Api}/templates/import")));
        string[] cols = ["Schedule Code", "Category", "State", "Geo Type", "Geo Code", "Geo Name", "Billing Type", "Years", "Quarters",
            "Calculation Model", "Adopt Fee Schedule Id", "Multiplier Pct", "Fallback Category", "Status", "Source", "Notes"];
        // Adopt Fee Schedule Id takes a schedule code, here LINES. Years and Quarters take
        // comma-separated lists.
        string[] row = ["IMP-1", "Clinical Lab", "TX", "State", "TX", "Texas", "Institutional", "2025, 2026", "1,2", "Fixed", "LINES", "5", "", "Inactive", "CMS", ""];
        // The second data row copies the first and replaces only Schedule Code and Category, with
        // "IMP-2" and "Nope", so the error names Row 3.
        Assert.Matches("^400 .*Row 3: Category 'Nope' is not valid", await Text(c.PostAsync($"{Api}/import", ApiFactory.Sheet(cols, row, [.. row.Select((v, i) => i < 2 ? new[] { "IMP-2", "Nope" }[i] : v)]))));
        Assert.StartsWith("200", await Text(c.PostAsync($"{Api}/import", ApiFactory.Sheet(cols, row))));
        // Exactly one schedule matches IMP, so the rejected file saved neither of its rows.
        // "Clinical Lab" reads back as category 2.
        Assert.Equal(["2"], Codes(await Get(c, $"{Api}?filterScheduleCode=IMP"), "category"));
    }

    [Fact]
    public async Task Selection_takes_the_most_specific_geography_and_fees_come_from_lines_adoption_or_fallback()
    {
        var (c, _, _) = await factory.CreateSignedInClientAsync();
        // Maps zip 75001 to geo code 0099 for 2026 under fsCategory 2. This mapping is what lets
        // the PHYS-LOC locality match below.
        await Create(c, "/api/ZipGeoMappings", new { fsCategory = 2, state = "TX", zip = "75001", year = 2026, geoCode = "0099" });
        var nat = await Create(c, Api, Schedule("PHYS-NAT"));
        await Create(c, $"{Api}/{nat}/lines", Line("99213", 100));
        // PHYS-LOC is a locality schedule for geo code 0099 with calculationModel 4. Its 99213
        // line has a fee of 120 and a 75th-percentile fee of 150.
        var loc = await Create(c, Api, Schedule("PHYS-LOC", ("geoType", 2), ("state", "TX"), ("geoCode", "0099"), ("calculationModel", 4), ("years", new[] { 2026 })));
        await Create(c, $"{Api}/{loc}/lines", Line("99213", 120, fee75th: 150));
        // ANES adopts PHYS-NAT through its lowercase code, with a -10 percent multiplier. ASC
        // names category 0 as its fallback and has no lines of its own.
        var adopt = await Create(c, Api, Schedule("ANES", ("category", 1), ("adoptFeeScheduleId", "phys-nat"), ("multiplierPct", -10)));
        var fallback = await Create(c, Api, Schedule("ASC", ("category", 4), ("fallbackCategory", 0)));

        var selected = await Post(c, $"{Api}/selection", new { category = 0, zip = "75001", dateOfService = "2026-03-01", cptHcpcs = "99213", units = 2 });
        // For zip 75001 the locality schedule is chosen over the national one. The expected total
        // of 300.00 equals the 75th-percentile fee of 150 times 2 units.
        Assert.Equal("PHYS-LOC|Locality|0099|300.00", Values(selected, "scheduleCode", "matchedOn", "mappedGeoCode") + "|" + Values(selected.GetProperty("fee"), "totalFee"));
        // Zip 10001 has no mapping, so the national PHYS-NAT schedule is selected.
        Assert.Equal("PHYS-NAT", Values(await Post(c, $"{Api}/selection", new { category = 0, zip = "10001", year = 2026 }), "scheduleCode"));
        // No schedule exists in category 6, which gives 404.
        await Post(c, $"{Api}/selection", new { category = 6, zip = "75001" }, Code.NotFound);

        // The adopted fee is PHYS-NAT's 100 less 10 percent, which is 90.00, and 3 units make
        // 270.00.
        Assert.Equal("Adopted|90.00|270.00", Values(await Get(c, $"{Api}/selection/cpt-fee?feeScheduleId={adopt}&cptHcpcs=99213&units=3"), "source", "unitFee", "totalFee"));
        // The fee for ASC comes through fallback category 0 from PHYS-LOC at zip 75001. The
        // expected unit fee of 150.00 equals that line's 75th-percentile figure.
        Assert.Equal("Fallback|PHYS-LOC|150.00", Values(await Get(c, $"{Api}/selection/cpt-fee?feeScheduleId={fallback}&cptHcpcs=99213&zip=75001"), "source", "sourceScheduleCode", "unitFee"));
        // An unknown code answers 200 with found set to false, while an unknown schedule id
        // answers 404.
        Assert.Equal("False", Values(await Get(c, $"{Api}/selection/cpt-fee?feeScheduleId={nat}&cptHcpcs=00001"), "found"));
        await Get(c, $"{Api}/selection/cpt-fee?feeScheduleId={Guid.NewGuid()}&cptHcpcs=99213", Code.NotFound);
    }

    [Fact]
    public async Task Zip_geo_mappings_are_maintained_listed_and_imported_per_category()
    {
        var (c, _, _) = await factory.CreateSignedInClientAsync();
        const string url = "/api/ZipGeoMappings";
        Assert.Equal(3, (await Get(c, $"{url}/lookups")).GetProperty("fsCategoryItems").GetArrayLength());
        // The state is sent in lowercase and is read back below as "NY".
        var body = new { fsCategory = 0, state = "ny", zip = "10001", year = 2026, geoCode = "35614", description = "NYC" };
        var id = await Create(c, url, body);
        await Post(c, url, body, Code.BadRequest);
        // The with expression changes only description and keeps the same zip, year and category.
        await Put(c, $"{url}/{id}", body with { description = "Manhattan" });
        Assert.Equal("NY|Manhattan", Values(await Get(c, $"{url}/{id}"), "state", "description"));

        Assert.Contains("Clinical_Template", await Text(c.GetAsync($"{url}/templates?fsCategory=2")));
        string[] header = ["State", "Zip", "Year", "Locality Code", "Description", "Active"];
        // The row has a four-digit zip, a blank Locality Code and "maybe" in Active. The error
        // names Geo Code even though the column header says Locality Code.
        Assert.Matches("^400 .*Row 2: Geo Code is required", await Text(c.PostAsync($"{url}/import?fsCategory=2", ApiFactory.Sheet(header, ["TX", "7500", "2026", "", "", "maybe"]))));
        // The zip "2108" is listed below as "02108", and the state "ma" is matched by
        // filterStateZip=ma.
        Assert.StartsWith("200", await Text(c.PostAsync($"{url}/import?fsCategory=2", ApiFactory.Sheet(header, ["TX", "75001", "2026", "0099", "Dallas", "Yes"], ["ma", "2108", "2026", "01", "", "No"]))));

        var page = await Get(c, $"{url}?fsCategory=2&sortBy=zip&sortOrder=desc");
        // Sorted descending by zip as text, "75001" comes before "02108".
        Assert.Equal(["75001", "02108"], Codes(page, "zip"));
        Assert.Equal(["02108"], Codes(await Get(c, $"{url}?active=false&filterStateZip=ma&search=02"), "zip"));
        // The bulk delete takes the two imported ids from the category 2 page. The NY mapping made
        // by create is deleted singly afterwards.
        await Post(c, $"{url}/bulk-delete", new { ids = page.GetProperty("items").EnumerateArray().Select(i => i.GetProperty("id").GetGuid()) });
        await Delete(c, $"{url}/{id}");
        await Delete(c, $"{url}/{id}", Code.NotFound);
        Assert.Equal("0", Values(await Get(c, url), "totalCount"));
    }

    [Fact]
    public async Task An_entity_has_one_fee_schedule_set_by_percent_or_custom_lines()
    {
        var (c, _, _) = await factory.CreateSignedInClientAsync();
        var entity = await Create(c, "/api/Entities", new { legalName = "Fee Clinic", taxId = "123456789", type = 2, specialties = new[] { 1 } });
        var (url, list) = ($"/api/entities/{entity}/fee-schedule", "/api/entities/fee-schedules");
        // The entity is offered as available because it has no fee schedule yet, and its
        // fee-schedule GET answers 404.
        Assert.Equal(["Fee Clinic"], Codes(await Get(c, $"{list}/available-entities"), "name"));
        await Get(c, url, Code.NotFound);

        // Builds the multipart form from the strategy values, the Medicare percents and
        // failIfExists as text fields. The CSV is added under billableCustomFile only when one is
        // given.
        MultipartFormDataContent Form(int billable, bool fail = false, string? csv = null)
        {
            var form = new MultipartFormDataContent();
            foreach (var (k, v) in new[] { ("billableCommercialInStrategy", $"{billable}"), ("billableMedicarePercent", "120"), ("expectedCommercialInStrategy", "0"), ("expectedMedicarePercent", "150"), ("failIfExists", $"{fail}") })
                form.Add(new StringContent(v), k);
            if (csv != null) form.Add(new ByteArrayContent(Encoding.UTF8.GetBytes(csv)), "billableCustomFile", "c.csv");
            return form;
        }
        // With failIfExists true the first save succeeds, and the same request a second time is
        // refused with "already exists".
        Assert.Equal(Code.OK, (await c.PutAsync(url, Form(0, true))).StatusCode);
        Assert.Contains("already exists", await Text(c.PutAsync(url, Form(0, true))));
        // A billable strategy of 1 requires billableCustomFile.
        Assert.Contains("Billable custom file is required", await Text(c.PutAsync(url, Form(1))));
        var template = await (await c.GetAsync($"{list}/custom-template")).Content.ReadAsStringAsync();
        Assert.StartsWith("payerName,placeOfServiceId,", template);
        // The bad row is appended straight after the template text and is reported as Row 2,
        // because "x" is not a number.
        Assert.Contains("Row 2: amounts must be numbers", await Text(c.PutAsync(url, Form(1, false, template + "Aetna,11,1|2,x,80,"))));
        // The same row with numeric amounts is accepted, and "1|2" in its service type cell
        // becomes two codes.
        Assert.Equal(Code.OK, (await c.PutAsync(url, Form(1, false, template + "Aetna,11,1|2,100,80,note"))).StatusCode);

        // The saved schedule reflects the last form sent: strategy 1, one custom line and an
        // expected Medicare percent of 150.
        Assert.Equal("1|1|150", Values(await Get(c, url), "billableCommercialInStrategy", "billableCustomLineCount", "expectedMedicarePercent"));
        Assert.Equal(["[\"1\",\"2\"]"], Codes(await Get(c, $"{url}/custom-lines/0"), "serviceTypeCodes"));
        Assert.Equal(["Fee Clinic"], Codes(await Get(c, $"{list}?search=fee&sortBy=EntityName&filterBillableStrategy=1"), "entityName"));
        // The entity now has a schedule, so it is no longer offered as available.
        Assert.Empty(Codes(await Get(c, $"{list}/available-entities"), "name"));
        // Deleting answers 200 and deleting a second time answers 404. After that, custom lines
        // also answer 404.
        await Delete(c, url, Code.OK);
        await Delete(c, url, Code.NotFound);
        await Get(c, $"{url}/custom-lines/1", Code.NotFound);
    }
}
