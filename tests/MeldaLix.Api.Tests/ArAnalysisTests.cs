/*
 * Runs the insurance accounts-receivable analysis API end to end through the shared factory, each
 * test signing in a fresh organization so its sessions and payers stay apart. A session is created
 * from an intake CSV, started, and then stops at numbered stages; the status call shows stage 3
 * for claim-integrity conflicts, 4 for payers not found, 6 and 7 for provider and facility
 * participation, and 8 once it waits for pricing inputs. Each stop is cleared by a skip, or by
 * uploading corrections keyed by row number, before a fee-schedule mode is chosen and inputs are
 * submitted. The tests then check report totals, per-line amounts, exports, fee tiers and
 * organization isolation.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Api.Tests;

[Collection(ApiCollection.Name)]
public class ArAnalysisTests(ApiFactory factory)
{
    private const string Api = "/api/RcmIntelligence/InsuranceArAnalysis";
    /// <summary>
    /// Nine columns ending in a newline; each test appends its data rows directly after it.
    /// </summary>
    private const string Header = "ClaimId,PatientName,DateOfService,PayerName,PlanName,CptCode,Units,BilledAmount,PaidAmount\n";

    /// <summary>
    /// The form field name defaults to "file"; CreateSessionAsync passes "IntakeFile" instead.
    /// </summary>
    private static MultipartFormDataContent Csv(string body, string name = "file", string fileName = "intake.csv") =>
        new() { { new ByteArrayContent(Encoding.UTF8.GetBytes(body)), name, fileName } };

    /// <summary>
    /// The practice name sent here is what the list search in the first test finds with the
    /// lowercase term "main street".
    /// </summary>
    private static async Task<Guid> CreateSessionAsync(HttpClient client, string csv)
    {
        var form = Csv(csv, "IntakeFile");
        form.Add(new StringContent("Main Street Clinic"), "PracticeName");
        form.Add(new StringContent("1"), "SourceType");
        var created = await client.PostAsync(Api, form);
        Assert.Equal(HttpStatusCode.Created, created.StatusCode);
        return (await ApiFactory.DataAsync(created)).GetProperty("sessionId").GetGuid();
    }

    private static async Task<JsonElement> StatusAsync(HttpClient client, Guid id) => await ApiFactory.DataAsync(await client.GetAsync($"{Api}/{id}/status"));

    /// <summary>
    /// Any expected status can be passed, not just OK; on mismatch the message carries the status
    /// and response body.
    /// </summary>
    private static async Task Ok(Task<HttpResponseMessage> call, HttpStatusCode expected = HttpStatusCode.OK)
    {
        var response = await call;
        Assert.True(response.StatusCode == expected, $"{response.StatusCode}: {await response.Content.ReadAsStringAsync()}");
    }

    [Fact]
    public async Task A_session_with_an_unknown_payer_stops_there_is_skipped_and_reaches_the_report_exports_and_estimate()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        await Ok(client.PostAsJsonAsync("/api/Payers", new { payerName = "Acme Health", aliases = "ACME", entityType = 0 }), HttpStatusCode.Created);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"{Api}/templates/intake")).StatusCode);

        // The third row has an unparsable date and a payer that was never registered; C1 appears
        // on two lines with different CPT codes, the second with blank units.
        var id = await CreateSessionAsync(client, Header + "C1,Ann,2025-01-05,Acme Health,,99213,1,200,50\nC1,Ann,2025-01-05,Acme Health,,99214,,300,100\nC2,Bob,not-a-date,Nobody Ins,,99213,1,100,0\n");
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"{Api}/{id}/data-validation-errors/download")).StatusCode);
        // Starting is refused with 400 while the stored intake still has the invalid date.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync($"{Api}/{id}/start", null)).StatusCode);
        // Re-uploading the intake with a valid date for C2 replaces the rows; the unknown payer
        // remains, which the dry run reports as one missing payer but not as a blocking issue.
        var intake = await client.PostAsync($"{Api}/{id}/intake", Csv(Header + "C1,Ann,2025-01-05,Acme Health,,99213,1,200,50\nC1,Ann,2025-01-05,Acme Health,,99214,,300,100\nC2,Bob,2025-02-01,Nobody Ins,,99213,1,100,0\n"));
        Assert.True((await ApiFactory.DataAsync(intake)).GetProperty("isValid").GetBoolean());
        var dry = await ApiFactory.DataAsync(await client.PostAsync($"{Api}/{id}/dry-run", null));
        Assert.Equal(1, dry.GetProperty("payersNotFound").GetInt32());
        Assert.False(dry.GetProperty("hasBlockingIssues").GetBoolean());

        await Ok(client.PostAsync($"{Api}/{id}/start", null), HttpStatusCode.Accepted);
        // The run halts at stage 4 because of the unregistered payer on C2.
        Assert.Equal(4, (await StatusAsync(client, id)).GetProperty("currentStage").GetInt32());
        var payerFile = await client.GetAsync($"{Api}/{id}/payer-not-found/download");
        using (var sheet = new ClosedXML.Excel.XLWorkbook(await payerFile.Content.ReadAsStreamAsync()))
            Assert.Equal("C2", sheet.Worksheet(1).Cell(2, 2).GetString());
        // Submitting inputs is refused while the run still waits at the payer stop.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync($"{Api}/{id}/submit-inputs", new { commercialMedicareMultiplierPct = 150 })).StatusCode);
        await Ok(client.PostAsync($"{Api}/{id}/payer-not-found/skip", null));
        Assert.Equal(8, (await StatusAsync(client, id)).GetProperty("currentStage").GetInt32());
        await Ok(client.PostAsJsonAsync($"{Api}/{id}/fs-mode", new { mode = 3 }), HttpStatusCode.NoContent);
        await Ok(client.PostAsJsonAsync($"{Api}/{id}/submit-inputs", new { commercialMedicareMultiplierPct = 150 }), HttpStatusCode.NoContent);

        var report = await ApiFactory.DataAsync(await client.GetAsync($"{Api}/{id}/report"));
        // Two claims (C1 and C2) although three lines were uploaded; claim-details below counts
        // the 3 lines.
        Assert.Equal(2, report.GetProperty("totalClaims").GetInt32());
        // 450 equals billed minus paid over all three lines: (200 − 50) + (300 − 100) + (100 − 0)
        // = 150 + 200 + 100, so the skipped C2 line is still counted.
        Assert.Equal(450m, report.GetProperty("recoverableAmount").GetDecimal());
        var issue = report.GetProperty("issues")[0];
        // The skipped row is kept as a stage-4 issue on claim C2.
        Assert.Equal((4, "C2"), (issue.GetProperty("stage").GetInt32(), issue.GetProperty("claimId").GetString()));

        // A single open-ended tier from 0 at 20 percent applies to any recoverable total.
        await Ok(client.PutAsJsonAsync("/api/recovery-service-fee-tiers", new { tiers = new[] { new { minAmount = 0, maxAmount = (decimal?)null, feePercent = 20 } } }), HttpStatusCode.NoContent);
        var estimate = await ApiFactory.DataAsync(await client.PostAsJsonAsync($"{Api}/{id}/estimate-recovery-service-value", new { }));
        // 20 percent of the 450 recoverable amount is 90.
        Assert.Equal(90m, estimate.GetProperty("estimatedServiceFee").GetDecimal());
        // An xlsx file is a zip archive, so it starts with the "PK" signature; the PDF export
        // starts with "%PDF".
        Assert.Equal("PK", Encoding.ASCII.GetString((await client.GetByteArrayAsync($"{Api}/{id}/report/export"))[..2]));
        Assert.Equal("%PDF", Encoding.ASCII.GetString((await client.GetByteArrayAsync($"{Api}/{id}/report/export/pdf"))[..4]));
        Assert.Equal(3, (await ApiFactory.DataAsync(await client.GetAsync($"{Api}/{id}/claim-details"))).GetProperty("totalCount").GetInt32());
        Assert.Equal(1, (await ApiFactory.DataAsync(await client.GetAsync($"{Api}/{id}/diagnostics"))).GetProperty("rowsWithIssues").GetInt32());
        Assert.Contains((await ApiFactory.DataAsync(await client.GetAsync($"{Api}/{id}/log"))).GetProperty("entries").EnumerateArray(),
            e => e.GetProperty("fileName").GetString() == "PayerNotFound.xlsx");
        // The payer-not-found file named in the log can be fetched again by kind and file name.
        await Ok(client.GetAsync($"{Api}/{id}/files/download?fileKind=6&fileName=PayerNotFound.xlsx"));
        await Ok(client.GetAsync($"{Api}/{id}/intake/download"));

        var list = await ApiFactory.DataAsync(await client.GetAsync($"{Api}?search=main%20street&sortBy=practiceName"));
        Assert.Equal(1, list.GetProperty("totalCount").GetInt32());
        var (today, yesterday) = (DateTime.UtcNow.ToString("yyyy-MM-dd"), DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd"));
        // Filtering on today's UTC date as both bounds still finds the session created in this
        // test; a to-date of yesterday finds none.
        Assert.Equal(1, (await ApiFactory.DataAsync(await client.GetAsync($"{Api}?from={today}&to={today}&filterProcessedTo={today}"))).GetProperty("totalCount").GetInt32());
        Assert.Equal(0, (await ApiFactory.DataAsync(await client.GetAsync($"{Api}?to={yesterday}"))).GetProperty("totalCount").GetInt32());
        var (other, _, _) = await factory.CreateSignedInClientAsync();
        // A session of another organization answers 404, not 403, so its existence is not
        // disclosed.
        Assert.Equal(HttpStatusCode.NotFound, (await other.GetAsync($"{Api}/{id}")).StatusCode);
        await Ok(client.PostAsJsonAsync($"{Api}/bulk-delete", new { ids = new[] { id } }));
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{Api}/{id}")).StatusCode);
    }

    [Fact]
    public async Task Corrected_conflict_rows_resume_the_run_and_a_custom_fee_schedule_prices_the_lines()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        await Ok(client.PostAsJsonAsync("/api/Payers", new { payerName = "Acme Health", aliases = "", entityType = 0 }), HttpStatusCode.Created);
        // C2's paid amount of 150 exceeds its billed 100, which stops the run at the
        // claim-integrity stage (3).
        var id = await CreateSessionAsync(client, Header + "C1,Ann,2025-01-05,Acme Health,,99213,2,200,50\nC2,Bob,2025-01-06,Acme Health,,99214,1,100,150\n");
        await Ok(client.PostAsync($"{Api}/{id}/start", null), HttpStatusCode.Accepted);
        Assert.Equal(3, (await StatusAsync(client, id)).GetProperty("currentStage").GetInt32());
        await Ok(client.GetAsync($"{Api}/{id}/claim-integrity-conflicts/download"));
        // With no payer stop pending, the payer skip endpoint answers 404.
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync($"{Api}/{id}/payer-not-found/skip", null)).StatusCode);
        // Row 3 is C2 (the header is row 1); uploading a corrected paid amount of 90 resumes the
        // run by itself, straight to stage 8, with no separate resume call.
        await Ok(client.PostAsync($"{Api}/{id}/claim-integrity-conflicts/upload", Csv("RowNumber,PaidAmount\n3,90\n")));
        Assert.Equal(8, (await StatusAsync(client, id)).GetProperty("currentStage").GetInt32());
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"{Api}/{id}/provider-participation-not-found/download")).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync($"{Api}/{id}/facility-participation-not-found/skip", null)).StatusCode);

        await Ok(client.GetAsync($"{Api}/custom-fee-schedule/template"));
        // Custom mode 2 is accepted before any custom schedule exists, but submit-inputs then
        // fails with 400, so the mode is reverted before uploading.
        await Ok(client.PostAsJsonAsync($"{Api}/{id}/fs-mode", new { mode = 2, commercialInStrategy = 0 }), HttpStatusCode.NoContent);
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync($"{Api}/{id}/submit-inputs", new { commercialMedicareMultiplierPct = 150 })).StatusCode);
        await Ok(client.PostAsync($"{Api}/{id}/fs-mode/revert", null), HttpStatusCode.NoContent);
        var fs = Csv("payerName,serviceTypeCodes,amountCharged,amountAllowed\nAcme Health,99213|99215,120,100\n", fileName: "fs.csv");
        fs.Add(new StringContent("1"), "scope");
        // The pipe-separated codes 99213|99215 in one row load as 2 rates.
        Assert.Equal(2, (await ApiFactory.DataAsync(await client.PostAsync($"{Api}/{id}/custom-fee-schedule/upload", fs))).GetProperty("ratesLoaded").GetInt32());
        await Ok(client.PostAsJsonAsync($"{Api}/{id}/fs-mode", new { mode = 2, commercialInStrategy = 0 }), HttpStatusCode.NoContent);
        await Ok(client.PostAsJsonAsync($"{Api}/{id}/submit-inputs", new { commercialMedicareMultiplierPct = 150 }), HttpStatusCode.NoContent);

        var report = await ApiFactory.DataAsync(await client.GetAsync($"{Api}/{id}/report"));
        // The totals split per line: C1 expected 300 (consistent with 2 units × allowed 100 × the
        // 150 percent multiplier) less paid 50 gives 250, and C2 expected 100 less the corrected
        // paid 90 gives 10.
        Assert.Equal(300m + 100m, report.GetProperty("expectedAmount").GetDecimal());
        Assert.Equal(250m + 10m, report.GetProperty("recoverableAmount").GetDecimal());
    }
    [Fact]
    public async Task Participation_corrections_are_taken_by_row_number_and_a_payer_alias_is_priced_and_summed_as_its_payer()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        await Ok(client.PostAsJsonAsync("/api/Payers", new { payerName = "Aetna", aliases = "Aetna Inc", entityType = 0 }), HttpStatusCode.Created);
        // This intake uses its own columns without Units; row 2 names the payer by its alias and
        // has an NPI but no facility, row 3 uses the payer's own name with no NPI and an unknown
        // facility.
        var id = await CreateSessionAsync(client, "ClaimId,DateOfService,PayerName,ProviderNpi,FacilityName,CptCode,BilledAmount,PaidAmount\n"
            + "C1,2025-01-05,Aetna Inc,1234567890,,99213,100,50\nC2,2025-01-06,Aetna,,Nowhere,99213,100,50\n");
        var dry = await ApiFactory.DataAsync(await client.PostAsync($"{Api}/{id}/dry-run", null));
        Assert.Equal((1, 1), (dry.GetProperty("providerParticipationsNotFound").GetInt32(), dry.GetProperty("facilityParticipationsNotFound").GetInt32()));

        await Ok(client.PostAsync($"{Api}/{id}/start", null), HttpStatusCode.Accepted);
        // The provider participation stop (6) comes before the facility one (7).
        Assert.Equal(6, (await StatusAsync(client, id)).GetProperty("currentStage").GetInt32());
        // Row number 9 does not exist in the intake, so the correction upload is refused with 400.
        await Ok(client.PostAsync($"{Api}/{id}/provider-participation-not-found/upload", Csv("RowNumber,ProviderNpi\n9,\n")), HttpStatusCode.BadRequest);
        // Unlike the conflict upload, this upload only returns a preview; the run moves on when
        // resume is called.
        var preview = await ApiFactory.DataAsync(await client.PostAsync($"{Api}/{id}/provider-participation-not-found/upload", Csv("RowNumber,ProviderNpi\n2,\n")));
        Assert.Equal(1, preview.GetProperty("totalRows").GetInt32());
        await Ok(client.PostAsync($"{Api}/{id}/provider-participation-not-found/resume", null));
        Assert.Equal(7, (await StatusAsync(client, id)).GetProperty("currentStage").GetInt32());
        // Row 3 is C2, whose facility name is cleared; resume then advances to stage 8.
        await Ok(client.PostAsync($"{Api}/{id}/facility-participation-not-found/upload", Csv("RowNumber,FacilityName\n3,\n")));
        await Ok(client.PostAsync($"{Api}/{id}/facility-participation-not-found/resume", null));
        Assert.Equal(8, (await StatusAsync(client, id)).GetProperty("currentStage").GetInt32());

        var fs = Csv("payerName,serviceTypeCodes,amountCharged,amountAllowed\nAetna,99213,120,110\n", fileName: "fs.csv");
        fs.Add(new StringContent("1"), "scope");
        await Ok(client.PostAsync($"{Api}/{id}/custom-fee-schedule/upload", fs));
        await Ok(client.PostAsJsonAsync($"{Api}/{id}/fs-mode", new { mode = 2, commercialInStrategy = 0 }), HttpStatusCode.NoContent);
        await Ok(client.PostAsJsonAsync($"{Api}/{id}/submit-inputs", new { commercialMedicareMultiplierPct = 100 }), HttpStatusCode.NoContent);
        var alias = (await ApiFactory.DataAsync(await client.GetAsync($"{Api}/{id}/claim-details"))).GetProperty("items").EnumerateArray().Single(r => r.GetProperty("rowNumber").GetInt32() == 2);
        // The alias row is priced with the rate stored for the payer's own name: allowed 110 at a
        // 100 percent multiplier, less paid 50, gives 60.
        Assert.Equal((110m, 60m), (alias.GetProperty("expectedAmount").GetDecimal(), alias.GetProperty("recoverableAmount").GetDecimal()));
        // Both rows are summed under one byPayer entry carrying the payer's own name, not the
        // alias.
        Assert.Equal("Aetna", Assert.Single((await ApiFactory.DataAsync(await client.GetAsync($"{Api}/{id}/report"))).GetProperty("byPayer").EnumerateArray()).GetProperty("payerName").GetString());
    }

    [Fact]
    public async Task Fee_tiers_are_replaced_and_read_and_overlaps_are_refused()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        var put = await client.PutAsJsonAsync("/api/recovery-service-fee-tiers", new
        {
            tiers = new object[] { new { minAmount = 10000, maxAmount = (decimal?)null, feePercent = 15 }, new { minAmount = 0, maxAmount = 10000, feePercent = 25 } }
        });
        Assert.Equal(HttpStatusCode.NoContent, put.StatusCode);
        var tiers = await ApiFactory.DataAsync(await client.GetAsync("/api/recovery-service-fee-tiers"));
        // Reading back lists the tiers ordered by minimum amount, 25 then 15.
        Assert.Equal(new[] { 25m, 15m }, tiers.EnumerateArray().Select(t => t.GetProperty("feePercent").GetDecimal()));
        var overlap = await client.PutAsJsonAsync("/api/recovery-service-fee-tiers", new
        {
            tiers = new[] { new { minAmount = 0, maxAmount = 500, feePercent = 20 }, new { minAmount = 100, maxAmount = 900, feePercent = 10 } }
        });
        Assert.Equal(HttpStatusCode.BadRequest, overlap.StatusCode);
    }

    [Fact]
    public async Task Billing_review_pages_an_accounts_lines_in_the_window_with_status()
    {
        var (client, orgId, _) = await factory.CreateSignedInClientAsync();
        // Billing lines are seeded straight into the database; the lambda returns the SaveChanges
        // count because WithDb needs a value.
        factory.WithDb(db =>
        {
            db.BillingLines.AddRange(
                new BillingLine { OrganizationId = orgId, PatientAccountHeaderId = 7, ServiceDate = new DateOnly(2025, 1, 5), CptCode = "99213", ChargeAmount = 100, PaidAmount = 60, WriteOffAmount = 40 },
                new BillingLine { OrganizationId = orgId, PatientAccountHeaderId = 7, ServiceDate = new DateOnly(2025, 2, 5), CptCode = "99214", ChargeAmount = 150, PaidAmount = 0 },
                new BillingLine { OrganizationId = orgId, PatientAccountHeaderId = 7, ServiceDate = new DateOnly(2024, 2, 5), CptCode = "99215", ChargeAmount = 90 },
                new BillingLine { OrganizationId = orgId, PatientAccountHeaderId = 8, ServiceDate = new DateOnly(2025, 2, 5), CptCode = "99215", ChargeAmount = 90 });
            return db.SaveChanges();
        });
        // Account 7 has two lines in 2025; the 2024 line falls outside the window and the account
        // 8 line is filtered out, so totalCount is 2 even though the page holds one item.
        var page = await ApiFactory.DataAsync(await client.GetAsync("/api/BillingReview?patientAccountHeaderId=7&fromDate=2025-01-01&toDate=2025-12-31&pageSize=1"));
        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        Assert.Equal("Open", page.GetProperty("items")[0].GetProperty("status").GetString());
        Assert.Equal(1, page.GetProperty("writtenOffLines").GetInt32());
    }

    [Fact]
    public async Task The_entity_fee_schedule_mode_prices_a_line_at_its_facility_entitys_percent_of_the_medicare_fee()
    {
        var (client, _, _) = await factory.CreateSignedInClientAsync();
        await Ok(client.PostAsJsonAsync("/api/Payers", new { payerName = "Acme Health", aliases = "", entityType = 0 }), HttpStatusCode.Created);
        // The created entity's data is its id, read below with GetGuid.
        var entity = await ApiFactory.DataAsync(await client.PostAsJsonAsync("/api/Entities", new { legalName = "Fee Clinic", taxId = "123456789", type = 2, specialties = new[] { 1 } }));
        await Ok(client.PostAsJsonAsync("/api/Facilities", new { name = "ASC One", facilityType = "ASC", addressLine1 = "5 Oak", addressLine2 = "", zipCode = "73301", entityId = entity.GetGuid(), posCode = "24" }), HttpStatusCode.Created);
        var form = new MultipartFormDataContent();
        // The entity fee schedule is sent as form fields, not JSON.
        foreach (var (k, v) in new[] { ("billableCommercialInStrategy", "0"), ("billableMedicarePercent", "120"), ("expectedCommercialInStrategy", "0"), ("expectedMedicarePercent", "200") })
            form.Add(new StringContent(v), k);
        await Ok(client.PutAsync($"/api/entities/{entity.GetGuid()}/fee-schedule", form));
        var schedule = await ApiFactory.DataAsync(await client.PostAsJsonAsync("/api/FeeSchedules", new { scheduleCode = "MCR", geoCode = "US", geoName = "US", years = Array.Empty<int>(), quarters = Array.Empty<int>(), status = true }));
        // The Medicare schedule has one line for 99213 with a fee of 100.
        await Ok(client.PostAsJsonAsync($"/api/FeeSchedules/{schedule.GetGuid()}/lines", new { zip = "*", cptHcpcs = "99213", modifier = "*", feeAmount = 100 }), HttpStatusCode.Created);

        var id = await CreateSessionAsync(client, "ClaimId,DateOfService,PayerName,FacilityName,CptCode,BilledAmount,PaidAmount\nC1,2025-01-05,Acme Health,ASC One,99213,300,50\nC2,2025-01-06,Acme Health,,99213,300,50\n");
        await Ok(client.PostAsync($"{Api}/{id}/start", null), HttpStatusCode.Accepted);
        // Only C2 lacks a facility, so one row stops at the facility stage.
        Assert.Equal("1 row(s) need attention at the FacilityParticipation stage.", (await StatusAsync(client, id)).GetProperty("message").GetString());
        await Ok(client.PostAsync($"{Api}/{id}/facility-participation-not-found/skip", null));
        await Ok(client.PostAsJsonAsync($"{Api}/{id}/fs-mode", new { mode = 1 }), HttpStatusCode.NoContent);
        await Ok(client.PostAsJsonAsync($"{Api}/{id}/submit-inputs", new { commercialMedicareMultiplierPct = 150 }), HttpStatusCode.NoContent);
        var report = await ApiFactory.DataAsync(await client.GetAsync($"{Api}/{id}/report"));
        // C1 is priced at its facility entity's expected 200 percent of the 100 Medicare fee,
        // giving 200; the 300 matches C2's billed amount, that row having no facility.
        Assert.Equal(200m + 300m, report.GetProperty("expectedAmount").GetDecimal());
    }
}
