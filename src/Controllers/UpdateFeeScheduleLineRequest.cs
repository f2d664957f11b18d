using MeldaLix.Domain.Enums;

namespace MeldaLix.Api.Controllers
{
    /// <summary>
    /// Request payload for updating a single fee schedule line.
    /// </summary>
    public record UpdateFeeScheduleLineRequest(
        string Zip,
        string CptHcpcs,
        string Modifier,
        decimal FeeAmount,
        decimal? Rv,
        PctcIndicator? PctcIndicator,
        decimal? Fee50th = null,
        decimal? Fee60th = null,
        decimal? Fee70th = null,
        decimal? Fee75th = null,
        decimal? Fee80th = null,
        decimal? Fee85th = null,
        decimal? Fee90th = null,
        decimal? Fee95th = null);
}
