/*
 * A downloadable file's bytes, media type and name, with the XLSX media type kept as a constant.
 */
namespace MeldaLix.Application.Common.Models;

/// <summary>A file to download.</summary>
public record FileDto(byte[] Content, string ContentType, string FileName)
{
    public const string Xlsx = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
}
