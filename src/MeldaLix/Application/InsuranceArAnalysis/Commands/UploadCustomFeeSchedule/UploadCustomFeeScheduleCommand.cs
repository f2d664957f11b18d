/*
 * Accepts a custom fee schedule file while the session waits at FeeScheduleSelection or
 * AnalysisInputs. The injected parser reads the file, and its lines become one rate per payer and
 * service code. The rates go onto the session as JSON together with the chosen scope, the file is
 * stored for the FeeScheduleSelection stage, and a single SaveChangesAsync commits both.
 * ArPipeline.Compute reads these rates back under RateKey when the session's mode is the custom
 * fee schedule.
 */
using System.Text.Json;
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.InsuranceArAnalysis.Commands.UploadCustomFeeSchedule;

public record UploadCustomFeeScheduleCommand(Guid SessionId, Stream File, string FileName, CustomFeeScheduleScope Scope)
    : IRequest<Result<CustomFeeScheduleUploadResult>>;

public record CustomFeeScheduleUploadResult(int RatesLoaded, CustomFeeScheduleScope Scope);

/// <summary>Keeps the session's custom rates (allowed, else charged amount per payer and service code) for the custom fee schedule mode.</summary>
public class UploadCustomFeeScheduleCommandHandler(ArWorkspace ws, ICustomFeeScheduleParser parser)
    : IRequestHandler<UploadCustomFeeScheduleCommand, Result<CustomFeeScheduleUploadResult>>
{
    public async Task<Result<CustomFeeScheduleUploadResult>> Handle(UploadCustomFeeScheduleCommand r, CancellationToken ct)
    {
        if (await ws.FindAsync(r.SessionId, ct) is not { } s) return Result.NotFound();
        // Either waiting stage is accepted. A session that is not waiting, or is waiting
        // elsewhere, gets an error rather than NotFound.
        if (!ArPipeline.IsWaitingAt(s, ArAnalysisPipelineStage.FeeScheduleSelection, ArAnalysisPipelineStage.AnalysisInputs))
            return Result.Error("A custom fee schedule can be uploaded only at the fee schedule step.");
        if (!Enum.IsDefined(r.Scope)) return Result.Invalid(new ValidationError(nameof(r.Scope), "Unknown scope."));
        // The stream is buffered once, so the same bytes are both parsed and stored.
        var content = await ArWorkspace.BytesAsync(r.File, ct);
        var parsed = await parser.ParseAsync(new MemoryStream(content), r.FileName, ct);
        if (parsed.Errors.Count > 0) return Result.Invalid(parsed.Errors.Select(e => new ValidationError("File", e)).ToList());
        var rates = new Dictionary<string, decimal>();
        // A line counts only with an allowed or charged amount, and allowed wins. Keys are trimmed
        // and upper-cased, so a later line overwrites an earlier one: 'Acme'/'99213' at 80
        // followed by ' ACME '/'99213' at 90 leaves 90.
        foreach (var line in parsed.Lines.Where(l => (l.AmountAllowed ?? l.AmountCharged) is not null))
            foreach (var code in line.ServiceTypeCodes)
                rates[ArPipeline.RateKey(line.PayerName, code)] = (line.AmountAllowed ?? line.AmountCharged)!.Value;
        // Returning here writes nothing, so any earlier rates stay on the session.
        if (rates.Count == 0) return Result.Invalid(new ValidationError("File", "The file has no rates (a payer, service type codes and an amount)."));
        (s.CustomRatesJson, s.CustomFeeScheduleScope) = (JsonSerializer.Serialize(rates), r.Scope);
        await ws.StoreAsync(s, ArSessionFileKind.CustomFeeSchedule, r.FileName, content, $"Custom fee schedule with {rates.Count} rate(s) uploaded.",
            ArAnalysisPipelineStage.FeeScheduleSelection, ct);
        await ws.Db.SaveChangesAsync(ct);
        return new CustomFeeScheduleUploadResult(rates.Count, r.Scope);
    }
}
