using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>Reads custom fee schedule lines (payer, place of service, service type codes, amounts) from CSV or XLSX.</summary>
public interface ICustomFeeScheduleParser
{
    Task<FileDto> GetTemplateAsync(CancellationToken cancellationToken);

    /// <summary>All lines, or the row errors when any row is at fault.</summary>
    Task<CustomFeeScheduleParseResult> ParseAsync(Stream file, string fileName, CancellationToken cancellationToken);
}

public record CustomFeeScheduleLine(string PayerName, string? PlaceOfServiceId, List<string> ServiceTypeCodes,
    decimal? AmountCharged, decimal? AmountAllowed, string? Notes);

public record CustomFeeScheduleParseResult(List<CustomFeeScheduleLine> Lines, List<string> Errors);
