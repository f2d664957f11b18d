using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Models;

/// <summary>Body of the v1 clone: every field optional; a given one replaces the copied value.</summary>
public record CloneFeeScheduleRequest(
    string? ScheduleCode = null,
    FeeScheduleCategory? Category = null,
    string? State = null,
    FeeScheduleGeoType? GeoType = null,
    string? GeoCode = null,
    string? GeoName = null,
    BillingType? BillingType = null,
    List<int>? Years = null,
    List<int>? Quarters = null,
    CalculationModel? CalculationModel = null,
    string? AdoptFeeScheduleId = null,
    decimal? MultiplierPct = null,
    FeeScheduleCategory? FallbackCategory = null,
    FeeScheduleStatus? Status = null,
    string? Source = null,
    string? Notes = null);
