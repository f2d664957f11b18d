using System.Net;
using System.Net.Http.Json;
using MeldaLix.Domain.Entities;

namespace MeldaLix.Api.Tests;

[Collection(ApiCollection.Name)]
public class ArAnalysisTests(ApiFactory factory)
{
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
        factory.WithDb(db =>
        {
            db.BillingLines.AddRange(
                new BillingLine { OrganizationId = orgId, PatientAccountHeaderId = 7, ServiceDate = new DateOnly(2025, 1, 5), CptCode = "99213", ChargeAmount = 100, PaidAmount = 60, WriteOffAmount = 40 },
                new BillingLine { OrganizationId = orgId, PatientAccountHeaderId = 7, ServiceDate = new DateOnly(2025, 2, 5), CptCode = "99214", ChargeAmount = 150, PaidAmount = 0 },
                new BillingLine { OrganizationId = orgId, PatientAccountHeaderId = 7, ServiceDate = new DateOnly(2024, 2, 5), CptCode = "99215", ChargeAmount = 90 },
                new BillingLine { OrganizationId = orgId, PatientAccountHeaderId = 8, ServiceDate = new DateOnly(2025, 2, 5), CptCode = "99215", ChargeAmount = 90 });
            return db.SaveChanges();
        });
        var page = await ApiFactory.DataAsync(await client.GetAsync("/api/BillingReview?patientAccountHeaderId=7&fromDate=2025-01-01&toDate=2025-12-31&pageSize=1"));
        Assert.Equal(2, page.GetProperty("totalCount").GetInt32());
        Assert.Equal("Open", page.GetProperty("items")[0].GetProperty("status").GetString());
        Assert.Equal(1, page.GetProperty("writtenOffLines").GetInt32());
    }
}
