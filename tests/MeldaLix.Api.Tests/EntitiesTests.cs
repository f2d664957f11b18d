/*
 * Exercises the entity, location, provider and facility endpoints over HTTP. It covers create
 * validation, search, sort, paging and filters, linking and unlinking locations and providers per
 * entity, updates, single and bulk deletes, template download and spreadsheet import. Each test
 * starts from its own signed-in client, and the exact counts asserted depend on that client seeing
 * only the records it made. The last test adds a second client to show that another organization's
 * ids answer 404. The helpers check the expected status before returning the payload from
 * ApiFactory.DataAsync, so a wrong status fails at the call that caused it.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using ClosedXML.Excel;

namespace MeldaLix.Api.Tests;

[Collection(ApiCollection.Name)]
public class EntitiesTests(ApiFactory factory)
{
    /// <summary>
    /// Builds a valid create body. The type and the specialties go as numbers, and the optional
    /// text fields are sent as explicit nulls.
    /// </summary>
    private static object NewEntity(string name, string taxId) =>
        new { legalName = name, taxId, groupNpi = "1234567890", type = 2, specialties = new[] { 1, 4 }, dba = (string?)null, stateLicensedFacilityType = (string?)null, otherTypeDescription = (string?)null };

    /// <summary>
    /// A create response carries the new id as the bare payload. It is read as a Guid only after
    /// the status is confirmed as 201.
    /// </summary>
    private static async Task<Guid> CreateAsync(HttpClient client, string url, object body)
    {
        var response = await client.PostAsJsonAsync(url, body);
        Assert.Equal(HttpStatusCode.Created, response.StatusCode);
        return (await ApiFactory.DataAsync(response)).GetGuid();
    }

    /// <summary>
    /// Requires exactly 200, then returns the payload, which is either a detail object or a page
    /// with items and totalCount.
    /// </summary>
    private static async Task<JsonElement> GetAsync(HttpClient client, string url)
    {
        var response = await client.GetAsync(url);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await ApiFactory.DataAsync(response);
    }

    /// <summary>
    /// Returns one string field from each item of a page in list order, so a single assertion
    /// checks both the names and their order.
    /// </summary>
    private static string[] Names(JsonElement page, string field) =>
        page.GetProperty("items").EnumerateArray().Select(i => i.GetProperty(field).GetString()!).ToArray();

    [Fact]
    public async Task Entities_are_created_listed_with_search_sort_paging_read_and_updated()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        // This tax id contains a dash and is still accepted on create. The update below sends the
        // plain nine digits.
        var alpha = await CreateAsync(client, "api/Entities", NewEntity("Alpha Clinic", "12-3456789"));
        await CreateAsync(client, "api/Entities", NewEntity("Beta Group", "987654321"));
        await CreateAsync(client, "api/Entities", NewEntity("Gamma Clinic", "111222333"));

        // "clinic" matches Alpha Clinic and Gamma Clinic. Sorted descending by legal name with a
        // page size of 1, the page holds only Gamma Clinic, while totalCount still counts both
        // matches.
        var page = await GetAsync(client, "api/Entities?search=clinic&sortBy=legalName&sortOrder=desc&pageSize=1");
        Assert.Equal(["Gamma Clinic"], Names(page, "legalName"));
        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        Assert.Equal(["Beta Group"], Names(await GetAsync(client, "api/Entities?filterTaxId=987654321"), "legalName"));

        // The update answers 200, not the 204 that code sets return. The specialty list is
        // replaced rather than merged, so [3] is read back first.
        var update = await client.PutAsJsonAsync($"api/Entities/{alpha}", new { legalName = "Alpha Care", taxId = "123456789", type = 2, specialties = new[] { 3 }, status = 2, contactEmail = "a@b.c" });
        Assert.Equal(HttpStatusCode.OK, update.StatusCode);
        var detail = await GetAsync(client, $"api/Entities/{alpha}");
        Assert.Equal("Alpha Care", detail.GetProperty("legalName").GetString());
        Assert.Equal(2, detail.GetProperty("status").GetInt32());
        Assert.Equal(3, detail.GetProperty("specialties")[0].GetInt32());
    }

    [Fact]
    public async Task Locations_and_providers_are_created_linked_unlinked_and_listed_per_entity()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        var a = await CreateAsync(client, "api/Entities", NewEntity("A", "123456789"));
        var b = await CreateAsync(client, "api/Entities", NewEntity("B", "123456780"));
        // The location and the provider start out linked to entity A only.
        var location = await CreateAsync(client, "api/EntityLocations", new { entityIds = new[] { a }, locationName = "Main St", locationType = 1, physicalAddress = "1 Main St", posCode = "11" });
        var provider = await CreateAsync(client, "api/EntityProviders", new { entityIds = new[] { a }, providerName = "Dr. Who", npi = "1234567890", ssn = "", credential = 1, primarySpecialty = 4 });

        // Each link call returns the number of links it made, 1 here. Afterwards B lists the
        // location, and the provider's detail holds two entity ids.
        Assert.Equal(1, (await ApiFactory.DataAsync(await client.PostAsJsonAsync($"api/Entities/{b}/locations/link", new { entityLocationIds = new[] { location } }))).GetInt32());
        Assert.Equal(1, (await ApiFactory.DataAsync(await client.PostAsJsonAsync($"api/Entities/{b}/providers/link", new { entityProviderIds = new[] { provider } }))).GetInt32());
        Assert.Equal(["Main St"], Names(await GetAsync(client, $"api/EntityLocations?entityId={b}"), "locationName"));
        Assert.Equal(2, (await GetAsync(client, $"api/EntityProviders/{provider}")).GetProperty("entityIds").GetArrayLength());

        // Unlinking from A keeps the records themselves. A then lists no locations, and the
        // provider shows up among those not linked to A, found with a lowercase "who" search.
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"api/Entities/{a}/locations/{location}/link")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"api/Entities/{a}/providers/{provider}/link")).StatusCode);
        Assert.Empty(Names(await GetAsync(client, $"api/EntityLocations?entityId={a}"), "locationName"));
        Assert.Equal(["Dr. Who"], Names(await GetAsync(client, $"api/EntityProviders?notLinkedToEntityId={a}&search=who"), "providerName"));

        // An update sends the whole list of linked entities. Sending [a, b] links the location to
        // A again, and sending [b] on the provider leaves only B.
        var update = await client.PutAsJsonAsync($"api/EntityLocations/{location}", new { entityIds = new[] { a, b }, locationName = "Main Street", locationType = 2, isActive = false });
        Assert.Equal(HttpStatusCode.OK, update.StatusCode);
        Assert.Equal(2, (await GetAsync(client, $"api/EntityLocations/{location}")).GetProperty("entityIds").GetArrayLength());
        update = await client.PutAsJsonAsync($"api/EntityProviders/{provider}", new { entityIds = new[] { b }, providerName = "Dr. Who Jr", npi = "1234567890", credential = 2, isActive = true });
        Assert.Equal(HttpStatusCode.OK, update.StatusCode);
        Assert.Equal("Dr. Who Jr", (await GetAsync(client, $"api/EntityProviders/{provider}")).GetProperty("providerName").GetString());
    }

    [Fact]
    public async Task Facilities_are_created_listed_updated_and_every_kind_is_deleted_singly_and_in_bulk()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        var entity = await CreateAsync(client, "api/Entities", NewEntity("Owner", "123456789"));
        // A local factory that captures the owner's id, so the two facilities differ only by name.
        object Facility(string name) => new { name, facilityType = "ASC", addressLine1 = "2 Elm", addressLine2 = "", zipCode = "12345", entityId = entity, posCode = "24" };
        var f1 = await CreateAsync(client, "api/Facilities", Facility("North"));
        var f2 = await CreateAsync(client, "api/Facilities", Facility("South"));
        // sortBy=name with no sortOrder lists the facilities ascending.
        Assert.Equal(["North", "South"], Names(await GetAsync(client, "api/Facilities?sortBy=name"), "name"));

        // The update sends a nine-digit zip and a blank POS code and deactivates the facility. The
        // detail still reports the owner's legal name as entityName.
        var update = await client.PutAsJsonAsync($"api/Facilities/{f1}", new { name = "North Wing", facilityType = "Lab", addressLine1 = "3 Elm", addressLine2 = "", zipCode = "123456789", entityId = entity, posCode = "", isActive = false });
        Assert.Equal(HttpStatusCode.OK, update.StatusCode);
        Assert.Equal("Owner", (await GetAsync(client, $"api/Facilities/{f1}")).GetProperty("entityName").GetString());
        Assert.Equal(["North Wing"], Names(await GetAsync(client, "api/Facilities?isActive=false"), "name"));

        // An entity with facilities is in use.
        Assert.Equal(HttpStatusCode.Conflict, (await client.DeleteAsync($"api/Entities/{entity}")).StatusCode);
        // Both facilities are deleted first, one singly and one in bulk, so the entity is no
        // longer in use when its own deletion comes.
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"api/Facilities/{f1}")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("api/Facilities/bulk-delete", new { ids = new[] { f2 } })).StatusCode);
        var location = await CreateAsync(client, "api/EntityLocations", new { entityIds = new[] { entity }, locationName = "L", locationType = 1, physicalAddress = "", posCode = "" });
        // A provider may be created with an empty list of linked entities.
        var provider = await CreateAsync(client, "api/EntityProviders", new { entityIds = Array.Empty<Guid>(), providerName = "P", npi = "1111111111", ssn = "", credential = 1 });
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("api/EntityLocations/bulk-delete", new { ids = new[] { location } })).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.DeleteAsync($"api/EntityProviders/{provider}")).StatusCode);
        // With no facilities left, the bulk delete of the entity returns 200, and the client lists
        // no entities.
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("api/Entities/bulk-delete", new { ids = new[] { entity } })).StatusCode);
        Assert.Equal(0, (await GetAsync(client, "api/Entities")).GetProperty("totalCount").GetInt32());
        // The location was bulk deleted earlier, so its detail now answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/EntityLocations/{location}")).StatusCode);
    }

    [Fact]
    public async Task Templates_hold_the_import_headers_and_imports_save_every_kind()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        var template = await client.GetAsync("api/Facilities/templates/import");
        // The facilities template carries the "Entity" header in column 6 of the first row.
        using (var book = new XLWorkbook(await template.Content.ReadAsStreamAsync()))
            Assert.Equal("Entity", book.Worksheet(1).Cell(1, 6).GetString());

        // The first array of each call is the header, so rowsImported must equal the number of
        // arrays minus one.
        async Task Import(string url, params string[][] rows)
        {
            var response = await client.PostAsync(url, ApiFactory.Sheet(rows));
            Assert.True(response.IsSuccessStatusCode, await response.Content.ReadAsStringAsync());
            Assert.Equal(rows.Length - 1, (await ApiFactory.DataAsync(response)).GetProperty("rowsImported").GetInt32());
        }
        string[] entityHeader = ["Legal Name", "DBA", "Group NPI", "Tax ID", "Type", "Specialties", "State Licensed Facility Type", "Other Type Description", "Status", "Contact Name", "Contact Role", "Contact Email", "Contact Phone"];
        // Specialties takes a list of names separated by "; ". Type and Status take names rather
        // than numbers.
        await Import("api/Entities/import", entityHeader,
            ["One", "", "1234567890", "123456789", "GroupPractice", "Cardiology; Pediatrics", "", "", "", "", "", "", ""],
            ["Two", "", "", "987654321", "Hospital", "", "", "", "Inactive", "", "", "", ""]);
        // Entity cells name entities by legal name. "One;Two" links Loc 1 to both imported
        // entities, and Fac 2's lowercase "two" still resolves.
        await Import("api/EntityLocations/import", ["Location Name", "Location Type", "POS Code", "Physical Address", "Entities", "Active"],
            ["Loc 1", "Office", "11", "1 A St", "One;Two", "Yes"], ["Loc 2", "Clinic", "", "", "", "No"]);
        await Import("api/EntityProviders/import", ["Provider Name", "NPI", "SSN", "Credential", "Primary Specialty", "Entities", "Active"],
            ["Dr A", "1234567890", "", "MD", "Cardiology", "One", ""], ["Dr B", "1234567891", "123-45-6789", "NP", "", "", ""]);
        await Import("api/Facilities/import", ["Name", "Facility Type", "Address Line 1", "Address Line 2", "Zip Code", "Entity", "POS Code", "Active"],
            ["Fac 1", "ASC", "1 A St", "", "12345", "One", "24", "Yes"], ["Fac 2", "Lab", "2 B St", "", "12345-6789", "two", "", ""]);

        // The test expects the entity imported with Status "Inactive" to match status=2.
        Assert.Equal(1, (await GetAsync(client, "api/Entities?status=2&search=two")).GetProperty("totalCount").GetInt32());
        var one = (await GetAsync(client, "api/Entities?filterLegalName=one")).GetProperty("items")[0];
        // Entity One was named by exactly one imported location (Loc 1) and one provider (Dr A),
        // so both counts are 1.
        Assert.Equal(1, one.GetProperty("locationsCount").GetInt32());
        Assert.Equal(1, one.GetProperty("providersCount").GetInt32());
        // The search covers the facility type, so "lab" finds only Fac 2.
        Assert.Equal(["Fac 2"], Names(await GetAsync(client, "api/Facilities?search=lab"), "name"));
    }

    [Fact]
    public async Task Import_with_a_bad_row_saves_nothing_and_names_each_row()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        // Row 2 is valid. Row 3 has an empty name, a two-digit NPI, an unknown credential and an
        // unknown entity. Row 4 repeats Row 2's NPI inside the same file.
        var response = await client.PostAsync("api/EntityProviders/import", ApiFactory.Sheet(
            ["Provider Name", "NPI", "SSN", "Credential", "Primary Specialty", "Entities", "Active"],
            ["Good", "1234567890", "", "MD", "", "", ""],
            ["", "12", "", "Wizard", "", "Nobody", ""],
            ["Dup", "1234567890", "", "DO", "", "", ""]));
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var detail = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("detail").GetString()!;
        // Unlike the code-set imports, each problem here is its own "Row N:" sentence, and the
        // report opens with the line saying nothing was saved.
        Assert.StartsWith("Import failed — no records were saved.", detail);
        Assert.Contains("Row 3: Credential 'Wizard' is not valid.", detail);
        Assert.Contains("Row 3: Entity 'Nobody' not found.", detail);
        Assert.Contains("Row 4: A provider with NPI 1234567890 already exists.", detail);
        // Some rows failed, so the valid Row 2 is not saved either.
        Assert.Equal(0, (await GetAsync(client, "api/EntityProviders")).GetProperty("totalCount").GetInt32());
    }

    [Fact]
    public async Task Bad_input_gets_400_and_unknown_or_other_organization_ids_get_404()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        // A second signed-in client, used for the reads and deletes from another organization
        // below.
        var (other, _, _) = await factory.CreateSignedInClientAsync();
        var entity = await CreateAsync(client, "api/Entities", NewEntity("Mine", "123456789"));

        // One 400 body must contain both field errors, the empty legal name and the three-digit
        // tax id.
        var empty = await client.PostAsJsonAsync("api/Entities", NewEntity("", "123"));
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        var body = await empty.Content.ReadAsStringAsync();
        Assert.Contains("Legal name is required.", body);
        Assert.Contains("Tax ID must have 9 digits.", body);
        // An unknown entityId on a facility gives 400, while an unknown id in a location's
        // entityIds gives 404.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/Facilities", new { name = "F", facilityType = "ASC", addressLine1 = "1", addressLine2 = "", zipCode = "1", entityId = Guid.NewGuid(), posCode = "" })).StatusCode);
        // A three-digit NPI is rejected with 400 even though the linked entity exists.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/EntityProviders", new { entityIds = new[] { entity }, providerName = "P", npi = "123", ssn = "", credential = 1 })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync("api/EntityLocations", new { entityIds = new[] { Guid.NewGuid() }, locationName = "L", locationType = 1, physicalAddress = "", posCode = "" })).StatusCode);

        // The other client can neither read nor delete this entity, and both attempts answer 404.
        Assert.Equal(HttpStatusCode.NotFound, (await other.GetAsync($"api/Entities/{entity}")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await other.DeleteAsync($"api/Entities/{entity}")).StatusCode);
        // A PUT to an unknown facility id gives 404 even with a valid body. Unlinking an unknown
        // provider also gives 404, while a bulk delete of unknown location ids gives 400.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PutAsJsonAsync($"api/Facilities/{Guid.NewGuid()}", new { name = "F", facilityType = "A", addressLine1 = "1", addressLine2 = "", zipCode = "12345", entityId = entity, posCode = "", isActive = true })).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"api/Entities/{entity}/providers/{Guid.NewGuid()}/link")).StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("api/EntityLocations/bulk-delete", new { ids = new[] { Guid.NewGuid() } })).StatusCode);
        // The other client's own entity list stays empty.
        Assert.Equal(0, (await GetAsync(other, "api/Entities")).GetProperty("totalCount").GetInt32());
    }
}
