using MeldaLix.Application.Common.Models;

namespace MeldaLix.Application.Common.Interfaces;

/// <summary>Reads a custom fee schedule (CPT/HCPCS code and rate per row) and gives its template.</summary>
public interface ICustomFeeScheduleParser
{
    Task<FileDto> GetTemplateAsync(CancellationToken cancellationToken);

    Task<CustomFeeScheduleParseResult> ParseAsync(Stream file, string fileName, CancellationToken cancellationToken);
}

/// <summary>Rates by upper-cased code, and one message per row at fault.</summary>
public record CustomFeeScheduleParseResult(IReadOnlyDictionary<string, decimal> Rates, IReadOnlyList<string> Errors);
