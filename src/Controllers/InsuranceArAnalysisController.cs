/*
 * Exposes the HTTP endpoints for insurance AR analysis sessions under
 * api/RcmIntelligence/InsuranceArAnalysis, and the class-level Authorize attribute applies to
 * every action. Most actions turn route, form, query or body input into a MediatR command or
 * query, send it through the injected ISender, and map the returned Ardalis result. Success
 * becomes 200, 201, 202, 204 or a file download, NotFound becomes a 404 detail, and other statuses
 * mostly become a 400. Uploaded files are either buffered into rewound MemoryStreams or passed on
 * as the form file's own read stream. The response messages describe a workflow: create a session,
 * upload intake and PM reports, dry-run, start, answer each validation pause by downloading,
 * uploading, skipping, resuming or confirming, then read or export the report.
 */
using MeldaLix.Api.Infrastructure;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.InsuranceArAnalysis.Commands.CreateArAnalysisSession;
using MeldaLix.Application.InsuranceArAnalysis.Commands.DeleteArAnalysisSession;
using MeldaLix.Application.InsuranceArAnalysis.Commands.EstimateRecoveryServiceValue;
using MeldaLix.Application.InsuranceArAnalysis.Commands.ExportArAnalysisFullReport;
using MeldaLix.Application.InsuranceArAnalysis.Commands.ExportArAnalysisFullReportPdf;
using MeldaLix.Application.InsuranceArAnalysis.Commands.SetFsApplicationMode;
using MeldaLix.Application.InsuranceArAnalysis.Commands.RevertToFsModeSelection;
using MeldaLix.Application.InsuranceArAnalysis.Commands.UploadCustomFeeSchedule;
using MeldaLix.Application.InsuranceArAnalysis.Commands.StartArAnalysis;
using MeldaLix.Application.InsuranceArAnalysis.Commands.SubmitArAnalysisInputs;
using MeldaLix.Application.InsuranceArAnalysis.Commands.UploadArIntakeFile;
using MeldaLix.Application.InsuranceArAnalysis.Commands.UploadPmSourceReports;
using MeldaLix.Application.InsuranceArAnalysis.Commands.SkipClaimIntegrityConflicts;
using MeldaLix.Application.InsuranceArAnalysis.Commands.UploadClaimIntegrityConflictsFile;
using MeldaLix.Application.InsuranceArAnalysis.Commands.SkipPayerNotFound;
using MeldaLix.Application.InsuranceArAnalysis.Commands.UploadPayerNotFoundFile;
using MeldaLix.Application.InsuranceArAnalysis.Commands.SkipPlanNotFound;
using MeldaLix.Application.InsuranceArAnalysis.Commands.UploadPlanNotFoundFile;
using MeldaLix.Application.InsuranceArAnalysis.Commands.ConfirmContinueStage;
using MeldaLix.Application.InsuranceArAnalysis.Commands.SkipProviderParticipationNotFound;
using MeldaLix.Application.InsuranceArAnalysis.Commands.UploadProviderParticipationNotFoundFile;
using MeldaLix.Application.InsuranceArAnalysis.Commands.ResumeProviderParticipation;
using MeldaLix.Application.InsuranceArAnalysis.Commands.SkipFacilityParticipationNotFound;
using MeldaLix.Application.InsuranceArAnalysis.Commands.UploadFacilityParticipationNotFoundFile;
using MeldaLix.Application.InsuranceArAnalysis.Commands.ResumeFacilityParticipation;
using MeldaLix.Application.InsuranceArAnalysis.Commands.ResumePayerPlanValidation;
using MeldaLix.Domain.Entities;
using MeldaLix.Domain.Enums;
using MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadIntakeFile;
using MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadClaimIntegrityConflictsFile;
using MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadPayerNotFoundFile;
using MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadPlanNotFoundFile;
using MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadProviderParticipationNotFoundFile;
using MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadFacilityParticipationNotFoundFile;
using MeldaLix.Application.InsuranceArAnalysis.Queries.DownloadDataValidationErrorsFile;
using MeldaLix.Application.InsuranceArAnalysis.Queries.DryRunArAnalysis;
using MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisClaimDetails;
using MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisDiagnostics;
using MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisProcessingStatus;
using MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisReport;
using MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisSessionDetail;
using MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisSessions;
using MeldaLix.Application.InsuranceArAnalysis.Queries.GetArIntakeTemplate;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Api.Controllers;

[ApiController]
[Route("api/RcmIntelligence/InsuranceArAnalysis")]
[Authorize]
public class InsuranceArAnalysisController : ControllerBase
{
    /// <summary>
    /// Sends every command and query this controller builds. MediatR picks the handler from the
    /// request type, so the rules for each step live in those handlers and not here.
    /// </summary>
    private readonly ISender _sender;
    /// <summary>
    /// Supplies the caller's organization. List uses it to resolve OrganisationId, and
    /// DownloadSessionFile falls back to it when the current user carries no OrganizationId.
    /// </summary>
    private readonly ICurrentOrganizationIdProvider _currentOrg;
    /// <summary>
    /// Only CreateSession writes to this logger. It logs a warning when creation fails with any
    /// status other than Unauthorized.
    /// </summary>
    private readonly ILogger<InsuranceArAnalysisController> _logger;

    public InsuranceArAnalysisController(ISender sender, ICurrentOrganizationIdProvider currentOrg, ILogger<InsuranceArAnalysisController> logger)
    {
        _sender = sender;
        _currentOrg = currentOrg;
        _logger = logger;
    }

    /// <summary>
    /// Creates a session from form fields. The intake workbook is optional here, and UploadIntake
    /// is the separate route for sending it to an existing session.
    /// </summary>
    [HttpPost]
    [Consumes("multipart/form-data")]
    [ProducesResponseType(StatusCodes.Status201Created)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    public async Task<ActionResult<CreateArAnalysisSessionResult>> CreateSession(
        [FromForm] string PracticeName,
        [FromForm] ArSourceType SourceType,
        [FromForm] IFormFile? IntakeFile,
        CancellationToken cancellationToken)
    {
        Stream? intakeStream = null;
        string? intakeFileName = null;
        // A missing part and a zero-byte part are treated the same. In both cases the command
        // receives a null stream and a null file name instead of an empty stream.
        if (IntakeFile != null && IntakeFile.Length > 0)
        {
            // The form file's read stream is handed to the command as is, without being copied
            // into memory as UploadIntake does.
            intakeStream = IntakeFile.OpenReadStream();
            // Uses intake.xlsx as the name when the part carries no file name.
            intakeFileName = IntakeFile.FileName ?? "intake.xlsx";
        }
        var command = new CreateArAnalysisSessionCommand(PracticeName, SourceType, intakeStream, intakeFileName);

        var result = await _sender.Send(command, cancellationToken);

        if (result.IsSuccess)
        {
            // HttpContext.Items is storage for this one request. The success text is left under
            // the key ApiResponse.Message, and this controller never reads that key back.
            HttpContext.Items["ApiResponse.Message"] = "Session created successfully.";
            // Answers 201 with the full result as the body and a Location built from GetSession
            // and the new SessionId. The anonymous object's property must stay named sessionId to
            // match GetSession's route parameter.
            return CreatedAtAction(nameof(GetSession), new { sessionId = result.Value.SessionId }, result.Value);
        }

        // Unauthorized is the only failure status that gets its own response in this action.
        // NotFound and every other status fall through to the logged 400 below.
        if (result.Status == Ardalis.Result.ResultStatus.Unauthorized)
        {
            return ControllerResponseHelpers.UnauthorizedWithDetail("Authentication required or user is not authorized to create an AR analysis session.");
        }

        // This is a structured logging template: Status, Errors and ValidationErrors are captured
        // as named properties in the order of the arguments that follow.
        _logger.LogWarning("CreateSession failed. Status: {Status}, Errors: {Errors}, ValidationErrors: {ValidationErrors}",
            result.Status, result.Errors, result.ValidationErrors);
        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// Uploads the intake workbook for an existing session and returns the handler's validation
    /// result. The guid route constraint means a malformed id never matches this route, so routing
    /// answers it with a 404 before the action runs.
    /// </summary>
    [HttpPost("{sessionId:guid}/intake")]
    [Consumes("multipart/form-data")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ArIntakeValidationResult>> UploadIntake(
        Guid sessionId,
        [FromForm] IFormFile file,
        CancellationToken cancellationToken)
    {
        // A missing or empty file is rejected before any command is sent. The 400 carries a plain
        // string, not the detail format the helper methods produce.
        if (file == null || file.Length == 0)
        {
            return BadRequest("No file or empty file.");
        }

        // Buffering gives the handler a seekable stream that does not depend on the request body.
        // Because of await using, the stream is disposed only when the action returns, which is
        // after Send has completed.
        await using var stream = new MemoryStream();
        await file.CopyToAsync(stream, cancellationToken);
        // CopyToAsync leaves the position at the end of the stream. Without this rewind the
        // handler would read zero bytes.
        stream.Position = 0;

        // Uses intake.xlsx as the name when the upload carries no file name, matching
        // CreateSession.
        var command = new UploadArIntakeFileCommand(sessionId, stream, file.FileName ?? "intake.xlsx");
        var result = await _sender.Send(command, cancellationToken);

        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Intake file uploaded and validated.";
            return Ok(result.Value);
        }

        // NotFound always gets the fixed text Session not found, whatever errors the handler
        // attached.
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");
        }

        // Any other failure becomes a 400 built from both the validation errors and the plain
        // errors.
        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// CreateSession's CreatedAtAction points at this action by name. Renaming the method or its
    /// sessionId parameter would break the Location header that CreateSession produces.
    /// </summary>
    [HttpGet("{sessionId:guid}")]
    [ProducesResponseType(typeof(ArAnalysisSessionDetailDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ArAnalysisSessionDetailDto>> GetSession(
        Guid sessionId,
        CancellationToken cancellationToken)
    {
        var query = new GetArAnalysisSessionDetailQuery(sessionId);
        var result = await _sender.Send(query, cancellationToken);

        if (result.IsSuccess)
            return Ok(result.Value);

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");

        // Failures other than NotFound get one generic 400, and the handler's own errors are not
        // included.
        return ControllerResponseHelpers.BadRequestWithDetail("Invalid request or session data.");
    }

    /// <summary>
    /// Applies the same result mapping as GetSession to the processing-status query.
    /// </summary>
    [HttpGet("{sessionId:guid}/status")]
    [ProducesResponseType(typeof(ArAnalysisProcessingStatusDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ArAnalysisProcessingStatusDto>> GetStatus(
        Guid sessionId,
        CancellationToken cancellationToken)
    {
        var query = new GetArAnalysisProcessingStatusQuery(sessionId);
        var result = await _sender.Send(query, cancellationToken);

        if (result.IsSuccess)
            return Ok(result.Value);

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");

        return ControllerResponseHelpers.BadRequestWithDetail("Invalid request or session data.");
    }

    /// <summary>
    /// The template query's response is used directly as a file description, with no IsSuccess
    /// check. This action therefore has no failure branch, and whatever the handler returns is sent
    /// as a download.
    /// </summary>
    [HttpGet("templates/intake")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async Task<IActionResult> DownloadArIntakeTemplate(CancellationToken cancellationToken)
    {
        var query = new GetArIntakeTemplateQuery();
        var result = await _sender.Send(query, cancellationToken);
        return File(result.Content, result.ContentType, result.FileName);
    }

    /// <summary>
    /// Every failure becomes one 404, including a success that carries a null value. A caller
    /// therefore cannot tell a missing session from a session that has no stored intake.
    /// </summary>
    [HttpGet("{sessionId:guid}/intake/download")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DownloadIntakeFile(Guid sessionId, CancellationToken cancellationToken)
    {
        var query = new DownloadIntakeFileQuery(sessionId);
        var result = await _sender.Send(query, cancellationToken);

        if (!result.IsSuccess || result.Value == null)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Intake file is not available for this session.");
        }

        return File(result.Value.Content, result.Value.ContentType, result.Value.FileName);
    }

    /// <summary>
    /// Lists sessions using optional filters, search, sorting and paging. Every filter is forwarded
    /// unchanged, and only pageNumber and pageSize get defaults in this action.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(typeof(PaginatedList<ArAnalysisSessionListItemDto>), StatusCodes.Status200OK)]
    public async Task<ActionResult<PaginatedList<ArAnalysisSessionListItemDto>>> List(
        [FromQuery] Guid? OrganisationId,
        [FromQuery] ArAnalysisSessionStatus? status,
        [FromQuery] string? search,
        [FromQuery] DateTimeOffset? from,
        [FromQuery] DateTimeOffset? to,
        [FromQuery] string? searchField,
        [FromQuery] string? searchFields,
        [FromQuery] string? sortBy,
        [FromQuery] string? sortOrder,
        [FromQuery] string? filterPracticeName,
        [FromQuery] string? filterProcessedBy,
        [FromQuery] DateTimeOffset? filterProcessedFrom,
        [FromQuery] DateTimeOffset? filterProcessedTo,
        [FromQuery] int? pageNumber,
        [FromQuery] int? pageSize,
        CancellationToken cancellationToken)
    {
        // The parameter is overwritten with whatever ResolveOrganizationIdAsync returns for the
        // supplied id and the current organization, so the query never sees the raw query-string
        // value.
        OrganisationId = await this.ResolveOrganizationIdAsync(_currentOrg, OrganisationId, cancellationToken);
        // Arguments are positional and must match the order of GetArAnalysisSessionsQuery's
        // parameters. Many of them share a type, so swapping searchField and searchFields, or from
        // and filterProcessedFrom, would still compile. A request without paging gets page 1 with
        // 10 items, while any numbers the client sends are passed on as given.
        var query = new GetArAnalysisSessionsQuery(
            OrganisationId,
            status,
            search,
            from,
            to,
            searchField,
            searchFields,
            sortBy,
            sortOrder,
            filterPracticeName,
            filterProcessedBy,
            filterProcessedFrom,
            filterProcessedTo,
            pageNumber ?? 1,
            pageSize ?? 10);
        var result = await _sender.Send(query, cancellationToken);

        // Every failed query gets the same 400, and the handler's errors are not included.
        if (!result.IsSuccess)
        {
            return ControllerResponseHelpers.BadRequestWithDetail("Invalid request or query parameters.");
        }

        return Ok(result.Value);
    }

    /// <summary>
    /// Accepts one or more PM report files in a single multipart request and sends them all in one
    /// command. The single result covers the whole batch, so there is no per-file success or
    /// failure.
    /// </summary>
    [HttpPost("{sessionId:guid}/pm-reports")]
    [Consumes("multipart/form-data")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UploadPmReports(
        Guid sessionId,
        [FromForm] IFormFileCollection files,
        CancellationToken cancellationToken)
    {
        // Only an absent or empty collection is rejected. Zero-length files inside a non-empty
        // collection are not filtered out, so they reach the command as empty streams.
        if (files == null || files.Count == 0)
        {
            return BadRequest("No files provided.");
        }

        var commandInputs = new List<PmFileInput>();
        foreach (var file in files)
        {
            // Each file is copied into its own MemoryStream and rewound before being paired with
            // its name in a PmFileInput. A file without a name is called pm.xlsx.
            var stream = new MemoryStream();
            await file.CopyToAsync(stream, cancellationToken);
            stream.Position = 0;
            commandInputs.Add(new PmFileInput(stream, file.FileName ?? "pm.xlsx"));
        }

        var result = await _sender.Send(new UploadPmSourceReportsCommand(sessionId, commandInputs), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "PM source reports uploaded.";
            // Success returns an empty 200 without any value from the handler.
            return Ok();
        }

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");
        }
        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// Asks the handler to start the analysis for the session. Success is answered with 202
    /// Accepted and no body, unlike the other commands, which answer with 200 or 204.
    /// </summary>
    [HttpPost("{sessionId:guid}/start")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status202Accepted)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> StartAnalysis(Guid sessionId, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new StartArAnalysisCommand(sessionId), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "AR Analysis started.";
            return Accepted();
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");
        }
        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// The body is optional. When it is absent, request is null and the command receives null
    /// Tiers, so the handler decides what a missing tier list means.
    /// </summary>
    [HttpPost("{sessionId:guid}/estimate-recovery-service-value")]
    [ProducesResponseType(typeof(RecoveryServiceEstimationResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> EstimateRecoveryServiceValue(
        Guid sessionId,
        [FromBody] EstimateRecoveryServiceValueRequest? request,
        CancellationToken cancellationToken)
    {
        // The null-conditional access means a body that is sent without Tiers and a body that is
        // not sent at all both produce the same command.
        var command = new EstimateRecoveryServiceValueCommand(sessionId, request?.Tiers);
        var result = await _sender.Send(command, cancellationToken);

        // The estimate is returned as the 200 body, and unlike most actions this one sets no
        // ApiResponse.Message.
        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");
        }

        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// Sends only the CommercialMedicareMultiplierPct value from the body. Success is 204 with no
    /// content.
    /// </summary>
    [HttpPost("{sessionId:guid}/submit-inputs")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> SubmitInputs(Guid sessionId, [FromBody] SubmitArAnalysisInputsRequest request, CancellationToken cancellationToken)
    {
        var command = new SubmitArAnalysisInputsCommand(sessionId, request.CommercialMedicareMultiplierPct);
        var result = await _sender.Send(command, cancellationToken);
        if (result.IsSuccess)
        {
            return NoContent();
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");
        }
        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// Forwards Mode and the optional CommercialInStrategy from SetFsModeRequest. A null strategy
    /// is passed through unchanged. Success is 204.
    /// </summary>
    [HttpPost("{sessionId:guid}/fs-mode")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> SetFsMode(Guid sessionId, [FromBody] SetFsModeRequest request, CancellationToken cancellationToken)
    {
        var command = new SetFsApplicationModeCommand(sessionId, request.Mode, request.CommercialInStrategy);
        var result = await _sender.Send(command, cancellationToken);
        if (result.IsSuccess)
        {
            return NoContent();
        }

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");
        }
        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// Takes no body: the session id alone drives RevertToFsModeSelectionCommand. Success is 204.
    /// </summary>
    [HttpPost("{sessionId:guid}/fs-mode/revert")]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> RevertFsMode(Guid sessionId, CancellationToken cancellationToken)
    {
        var command = new RevertToFsModeSelectionCommand(sessionId);
        var result = await _sender.Send(command, cancellationToken);
        if (result.IsSuccess)
        {
            return NoContent();
        }

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");
        }
        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// Not tied to any session. The parser is resolved from DI for this request alone and called
    /// directly instead of through MediatR. There is no result status, so an exception from the
    /// parser is not turned into a 400 or 404 here.
    /// </summary>
    [HttpGet("custom-fee-schedule/template")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async Task<IActionResult> GetCustomFeeScheduleTemplate(
        [FromServices] ICustomFeeScheduleParser parser,
        CancellationToken cancellationToken)
    {
        var template = await parser.GetTemplateAsync(cancellationToken);
        return File(template.Content, template.ContentType, template.FileName);
    }

    /// <summary>
    /// RequestSizeLimit sets this action's maximum request body size to 20,000,000 bytes, and the
    /// server refuses a larger request before the action runs. The scope from the form travels with
    /// the file to the handler.
    /// </summary>
    [HttpPost("{sessionId:guid}/custom-fee-schedule/upload")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [RequestSizeLimit(20_000_000)]
    public async Task<IActionResult> UploadCustomFeeSchedule(
        Guid sessionId,
        [FromForm] IFormFile file,
        [FromForm] CustomFeeScheduleScope scope,
        CancellationToken cancellationToken)
    {
        // A missing or empty file gets a 400 in the helper's detail format, unlike the other
        // upload actions, which return a plain string.
        if (file is null || file.Length == 0)
        {
            return ControllerResponseHelpers.BadRequestWithDetail("File is required.");
        }

        // The form file's read stream is passed on without being copied. Because of await using,
        // it is disposed after Send returns, so the handler's reading must be finished by then.
        await using var stream = file.OpenReadStream();
        var command = new UploadCustomFeeScheduleCommand(sessionId, stream, file.FileName, scope);
        var result = await _sender.Send(command, cancellationToken);

        if (result.IsSuccess)
        {
            return Ok(result.Value);
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");
        }
        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// Runs the pre-start check without starting the analysis, then picks one of three messages.
    /// HasBlockingIssues is tested first. With it true and TotalIssuesFound 3, the text reads 3
    /// issue(s) found and asks for review. With it false and 2 issues, it reads 2 warning(s) found,
    /// analysis can proceed. With it false and 0 issues, it reports no issues. A blocking flag with
    /// a count of 0 still takes the first branch.
    /// </summary>
    [HttpPost("{sessionId:guid}/dry-run")]
    [ProducesResponseType(typeof(DryRunArAnalysisResult), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DryRun(Guid sessionId, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new DryRunArAnalysisQuery(sessionId), cancellationToken);

        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = result.Value.HasBlockingIssues
                ? $"Dry run completed. {result.Value.TotalIssuesFound} issue(s) found — review before starting analysis."
                : result.Value.TotalIssuesFound > 0
                    ? $"Dry run completed. {result.Value.TotalIssuesFound} warning(s) found — analysis can proceed."
                    : "Dry run completed. No issues found — ready to start analysis.";
            return Ok(result.Value);
        }

        // The controller cannot tell which case the handler met, so the NotFound text names both a
        // missing session and an intake that was never uploaded.
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found or intake file not uploaded.");
        }

        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// Any failure, including a success with a null value, becomes a 404 whose text says this file
    /// exists only after structural validation fails during intake upload.
    /// </summary>
    [HttpGet("{sessionId:guid}/data-validation-errors/download")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DownloadDataValidationErrors(Guid sessionId, CancellationToken cancellationToken)
    {
        var query = new DownloadDataValidationErrorsFileQuery(sessionId);
        var result = await _sender.Send(query, cancellationToken);

        if (!result.IsSuccess || result.Value == null)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("DataValidationErrors file is not available for this session. It is generated when structural validation fails during intake upload.");
        }

        return File(result.Value.Content, result.Value.ContentType, result.Value.FileName);
    }

    /// <summary>
    /// Follows the same all-failures-are-404 pattern as the other simple downloads, with text
    /// explaining when the conflicts file is produced.
    /// </summary>
    [HttpGet("{sessionId:guid}/claim-integrity-conflicts/download")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DownloadClaimIntegrityConflicts(Guid sessionId, CancellationToken cancellationToken)
    {
        var query = new DownloadClaimIntegrityConflictsFileQuery(sessionId);
        var result = await _sender.Send(query, cancellationToken);

        if (!result.IsSuccess || result.Value == null)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("ClaimIntegrityConflicts file is not available for this session. It is generated after the AR analysis detects claim integrity conflicts.");
        }

        return File(result.Value.Content, result.Value.ContentType, result.Value.FileName);
    }

    /// <summary>
    /// Buffers and rewinds the corrected conflicts file in the same way as UploadIntake, falling
    /// back to conflicts.xlsx when there is no name. Success is an empty 200 whose message says the
    /// analysis is resuming.
    /// </summary>
    [HttpPost("{sessionId:guid}/claim-integrity-conflicts/upload")]
    [Consumes("multipart/form-data")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UploadClaimIntegrityConflicts(
        Guid sessionId,
        [FromForm] IFormFile file,
        CancellationToken cancellationToken)
    {
        if (file == null || file.Length == 0)
        {
            return BadRequest("No file.");
        }

        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        ms.Position = 0;
        var result = await _sender.Send(new UploadClaimIntegrityConflictsFileCommand(sessionId, ms, file.FileName ?? "conflicts.xlsx"), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "File uploaded. Resuming analysis.";
            return Ok();
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            // This NotFound text covers both an unknown session and a session that does not accept
            // this file at its current point.
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found or the file cannot be uploaded for this session.");
        }
        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// Every skip, resume and confirm action in this controller answers success with an
    /// EmptyResponse object rather than no content, so clients always receive a body.
    /// </summary>
    [HttpPost("{sessionId:guid}/claim-integrity-conflicts/skip")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> SkipClaimIntegrityConflicts(
        Guid sessionId,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new SkipClaimIntegrityConflictsCommand(sessionId), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Conflicts skipped; analysis resuming.";
            return Ok(new Models.EmptyResponse());
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session or conflict file not found.");
        }
        // Only the first plain error is shown, and validation errors are not consulted. With no
        // errors at all, the text is Skip failed.
        return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.FirstOrDefault() ?? "Skip failed.");
    }

    /// <summary>
    /// Unlike the other downloads, this one separates its failures. NotFound gives a 404. Invalid
    /// gives a 400 with the first validation message, or a not-yet-available default. Any other
    /// outcome gives a 400 with the first plain error or Download failed. A success carrying a null
    /// value has neither status, so it reaches the last branch.
    /// </summary>
    [HttpGet("{sessionId:guid}/payer-not-found/download")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DownloadPayerNotFound(Guid sessionId, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new DownloadPayerNotFoundFileQuery(sessionId), cancellationToken);
        if (result.IsSuccess && result.Value != null)
        {
            return File(result.Value.Content, result.Value.ContentType, result.Value.FileName);
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session or Payer-NotFound file not found.");
        }
        if (result.Status == Ardalis.Result.ResultStatus.Invalid)
        {
            return ControllerResponseHelpers.BadRequestWithDetail(
                result.ValidationErrors.FirstOrDefault()?.ErrorMessage ?? "Payer-NotFound file is not yet available.");
        }
        return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.FirstOrDefault() ?? "Download failed.");
    }

    /// <summary>
    /// Buffers the corrected payer file in the same way as the other uploads, with
    /// payer-not-found.xlsx as the fallback name. Success returns an empty 200 with no value from
    /// the handler.
    /// </summary>
    [HttpPost("{sessionId:guid}/payer-not-found/upload")]
    [Consumes("multipart/form-data")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UploadPayerNotFound(
        Guid sessionId,
        [FromForm] IFormFile file,
        CancellationToken cancellationToken)
    {
        if (file == null || file.Length == 0)
        {
            return BadRequest("No file.");
        }

        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        ms.Position = 0;
        var result = await _sender.Send(new UploadPayerNotFoundFileCommand(sessionId, ms, file.FileName ?? "payer-not-found.xlsx"), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Payer-NotFound file uploaded.";
            return Ok();
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found or the file cannot be uploaded for this session.");
        }
        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// Sends the skip for payer validation. Failures other than NotFound show only the handler's
    /// first error.
    /// </summary>
    [HttpPost("{sessionId:guid}/payer-not-found/skip")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> SkipPayerNotFound(
        Guid sessionId,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new SkipPayerNotFoundCommand(sessionId), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Payer validation skipped; analysis resuming.";
            return Ok(new Models.EmptyResponse());
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session or Payer-NotFound file not found.");
        }
        return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.FirstOrDefault() ?? "Skip failed.");
    }

    /// <summary>
    /// Unlike the payer download, every failure here, including Invalid, becomes a 404 that
    /// explains when the plan file is produced.
    /// </summary>
    [HttpGet("{sessionId:guid}/plan-not-found/download")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DownloadPlanNotFound(Guid sessionId, CancellationToken cancellationToken)
    {
        var query = new DownloadPlanNotFoundFileQuery(sessionId);
        var result = await _sender.Send(query, cancellationToken);

        if (!result.IsSuccess || result.Value == null)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Plan-NotFound file is not available for this session. It is generated after the AR analysis reaches the plan validation step.");
        }

        return File(result.Value.Content, result.Value.ContentType, result.Value.FileName);
    }

    /// <summary>
    /// Same buffering and result mapping as UploadPayerNotFound, with plan-not-found.xlsx as the
    /// fallback name.
    /// </summary>
    [HttpPost("{sessionId:guid}/plan-not-found/upload")]
    [Consumes("multipart/form-data")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UploadPlanNotFound(
        Guid sessionId,
        [FromForm] IFormFile file,
        CancellationToken cancellationToken)
    {
        if (file == null || file.Length == 0)
        {
            return BadRequest("No file.");
        }

        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        ms.Position = 0;
        var result = await _sender.Send(new UploadPlanNotFoundFileCommand(sessionId, ms, file.FileName ?? "plan-not-found.xlsx"), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Plan-NotFound file uploaded.";
            return Ok();
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found or the file cannot be uploaded for this session.");
        }
        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// Sends the skip for plan validation. It uses the same mapping as the other skip actions.
    /// </summary>
    [HttpPost("{sessionId:guid}/plan-not-found/skip")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> SkipPlanNotFound(
        Guid sessionId,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new SkipPlanNotFoundCommand(sessionId), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Plan validation skipped; analysis resuming.";
            return Ok(new Models.EmptyResponse());
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session or Plan-NotFound file not found.");
        }
        return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.FirstOrDefault() ?? "Skip failed.");
    }

    /// <summary>
    /// stage is bound from the route segment into ArAnalysisPipelineStage. A segment that cannot be
    /// converted to the enum leaves a model-state error, which ApiController answers with a 400
    /// before the action runs.
    /// </summary>
    [HttpPost("{sessionId:guid}/stages/{stage}/confirm-continue")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ConfirmContinueStage(
        Guid sessionId,
        ArAnalysisPipelineStage stage,
        CancellationToken cancellationToken)
    {
        // The stage and the session id are sent together, so the handler alone decides whether
        // that stage can be acknowledged for this session.
        var result = await _sender.Send(new ConfirmContinueStageCommand(sessionId, stage), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Stage acknowledged.";
            return Ok(new Models.EmptyResponse());
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");
        }
        return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.FirstOrDefault() ?? "Confirm failed.");
    }

    /// <summary>
    /// Takes no file or body. It sends only the session id, and the success message says payers and
    /// plans are being validated again.
    /// </summary>
    [HttpPost("{sessionId:guid}/resume-payer-plan-validation")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ResumePayerPlanValidation(
        Guid sessionId,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new ResumePayerPlanValidationCommand(sessionId), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Re-validating payers and plans; analysis resuming.";
            return Ok(new Models.EmptyResponse());
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");
        }
        return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.FirstOrDefault() ?? "Resume failed.");
    }

    /// <summary>
    /// Any failure becomes a 404 whose text says the provider file exists only after the provider
    /// participation validation step.
    /// </summary>
    [HttpGet("{sessionId:guid}/provider-participation-not-found/download")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DownloadProviderParticipationNotFound(Guid sessionId, CancellationToken cancellationToken)
    {
        var query = new DownloadProviderParticipationNotFoundFileQuery(sessionId);
        var result = await _sender.Send(query, cancellationToken);

        if (!result.IsSuccess || result.Value == null)
        {
            return ControllerResponseHelpers.NotFoundWithDetail(
                "Provider-participation-not-found file is not available for this session. It is generated after the provider participation validation step.");
        }

        return File(result.Value.Content, result.Value.ContentType, result.Value.FileName);
    }

    /// <summary>
    /// Unlike the payer and plan uploads, this returns the handler's value as the 200 body. Its
    /// message asks the user to review the summary and click Continue, which matches
    /// ResumeProviderParticipation below. The fallback name is participation.xlsx.
    /// </summary>
    [HttpPost("{sessionId:guid}/provider-participation-not-found/upload")]
    [Consumes("multipart/form-data")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UploadProviderParticipationNotFound(
        Guid sessionId,
        [FromForm] IFormFile file,
        CancellationToken cancellationToken)
    {
        if (file == null || file.Length == 0)
        {
            return BadRequest("No file.");
        }

        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        ms.Position = 0;
        var result = await _sender.Send(
            new UploadProviderParticipationNotFoundFileCommand(sessionId, ms, file.FileName ?? "participation.xlsx"),
            cancellationToken);

        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Provider participation file uploaded. Review the summary and click Continue to resume.";
            return Ok(result.Value);
        }

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found or the file cannot be uploaded for this session.");
        }
        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// Sends the resume for provider participation. Failures other than NotFound show only the
    /// first plain error, or Resume failed.
    /// </summary>
    [HttpPost("{sessionId:guid}/provider-participation-not-found/resume")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ResumeProviderParticipation(
        Guid sessionId,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new ResumeProviderParticipationCommand(sessionId), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Provider participation validated; analysis resuming.";
            return Ok(new Models.EmptyResponse());
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");
        }
        return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.FirstOrDefault() ?? "Resume failed.");
    }

    /// <summary>
    /// Sends the skip for provider participation. It uses the same mapping as the other skip
    /// actions.
    /// </summary>
    [HttpPost("{sessionId:guid}/provider-participation-not-found/skip")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> SkipProviderParticipationNotFound(
        Guid sessionId,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new SkipProviderParticipationNotFoundCommand(sessionId), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Provider participation skipped; analysis resuming.";
            return Ok(new Models.EmptyResponse());
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session or provider participation file not found.");
        }
        return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.FirstOrDefault() ?? "Skip failed.");
    }

    /// <summary>
    /// Any failure becomes a 404 whose text says the facility file exists only after the facility
    /// participation validation step.
    /// </summary>
    [HttpGet("{sessionId:guid}/facility-participation-not-found/download")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DownloadFacilityParticipationNotFound(Guid sessionId, CancellationToken cancellationToken)
    {
        var query = new DownloadFacilityParticipationNotFoundFileQuery(sessionId);
        var result = await _sender.Send(query, cancellationToken);

        if (!result.IsSuccess || result.Value == null)
        {
            return ControllerResponseHelpers.NotFoundWithDetail(
                "Facility-participation-not-found file is not available for this session. It is generated after the facility participation validation step.");
        }

        return File(result.Value.Content, result.Value.ContentType, result.Value.FileName);
    }

    /// <summary>
    /// Like the provider upload, this returns the handler's value, declared as
    /// FacilityParticipationUploadPreviewDto, as the 200 body. The fallback name is facility.xlsx.
    /// </summary>
    [HttpPost("{sessionId:guid}/facility-participation-not-found/upload")]
    [Consumes("multipart/form-data")]
    [ProducesResponseType(typeof(FacilityParticipationUploadPreviewDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> UploadFacilityParticipationNotFound(
        Guid sessionId,
        [FromForm] IFormFile file,
        CancellationToken cancellationToken)
    {
        if (file == null || file.Length == 0)
        {
            return BadRequest("No file.");
        }

        await using var ms = new MemoryStream();
        await file.CopyToAsync(ms, cancellationToken);
        ms.Position = 0;
        var result = await _sender.Send(
            new UploadFacilityParticipationNotFoundFileCommand(sessionId, ms, file.FileName ?? "facility.xlsx"),
            cancellationToken);

        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Facility participation file uploaded.";
            return Ok(result.Value);
        }

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found or the file cannot be uploaded for this session.");
        }
        return ControllerResponseHelpers.BadRequestFromResult(result.ValidationErrors, result.Errors);
    }

    /// <summary>
    /// Sends the resume for facility participation. Failures other than NotFound show only the
    /// first plain error, or Resume failed.
    /// </summary>
    [HttpPost("{sessionId:guid}/facility-participation-not-found/resume")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ResumeFacilityParticipation(
        Guid sessionId,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new ResumeFacilityParticipationCommand(sessionId), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Facility participation acknowledged; analysis resuming.";
            return Ok(new Models.EmptyResponse());
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");
        }
        return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.FirstOrDefault() ?? "Resume failed.");
    }

    /// <summary>
    /// Sends the skip for facility participation. It uses the same mapping as the other skip
    /// actions.
    /// </summary>
    [HttpPost("{sessionId:guid}/facility-participation-not-found/skip")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> SkipFacilityParticipationNotFound(
        Guid sessionId,
        CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new SkipFacilityParticipationNotFoundCommand(sessionId), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Facility participation skipped; analysis resuming.";
            return Ok(new Models.EmptyResponse());
        }
        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session or facility participation file not found.");
        }
        return ControllerResponseHelpers.BadRequestWithDetail(result.Errors.FirstOrDefault() ?? "Skip failed.");
    }

    /// <summary>
    /// Returns the report only when the value is present. A success carrying a null value has
    /// status Ok, not NotFound, so it reaches the final generic 400 rather than the 404.
    /// </summary>
    [HttpGet("{sessionId:guid}/report")]
    [ProducesResponseType(typeof(ArAnalysisReportDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ArAnalysisReportDto>> GetReport(Guid sessionId, CancellationToken cancellationToken)
    {
        var query = new GetArAnalysisReportQuery(sessionId);
        var result = await _sender.Send(query, cancellationToken);

        if (result.IsSuccess && result.Value != null)
        {
            return Ok(result.Value);
        }

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Report is not available for this session. Complete the AR analysis to generate the report.");

        return ControllerResponseHelpers.BadRequestWithDetail("Invalid request or report data.");
    }

    /// <summary>
    /// Exposed as a GET even though it sends a command. Every failure, including a null value,
    /// becomes a 404 that says the analysis must be completed first.
    /// </summary>
    [HttpGet("{sessionId:guid}/report/export")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ExportReport(Guid sessionId, CancellationToken cancellationToken)
    {
        var command = new ExportArAnalysisFullReportCommand(sessionId);
        var result = await _sender.Send(command, cancellationToken);

        if (!result.IsSuccess || result.Value == null)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Full report export is not available for this session. Complete the AR analysis to generate the report.");
        }

        return File(result.Value.Content, result.Value.ContentType, result.Value.FileName);
    }

    /// <summary>
    /// PDF variant of ExportReport, with the same mapping. The content type and file name come from
    /// the handler's value.
    /// </summary>
    [HttpGet("{sessionId:guid}/report/export/pdf")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> ExportReportPdf(Guid sessionId, CancellationToken cancellationToken)
    {
        var command = new ExportArAnalysisFullReportPdfCommand(sessionId);
        var result = await _sender.Send(command, cancellationToken);

        if (!result.IsSuccess || result.Value == null)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Full report PDF export is not available for this session. Complete the AR analysis to generate the report.");
        }

        return File(result.Value.Content, result.Value.ContentType, result.Value.FileName);
    }

    /// <summary>
    /// Paging defaults are parameter defaults, page 1 with 50 per page. This differs from List,
    /// which uses 10 per page and fills missing values with null-coalescing. Any numbers the client
    /// sends are forwarded as given.
    /// </summary>
    [HttpGet("{sessionId:guid}/claim-details")]
    [ProducesResponseType(typeof(ArAnalysisClaimDetailsResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ArAnalysisClaimDetailsResponse>> GetClaimDetails(
        Guid sessionId,
        [FromQuery] int pageNumber = 1,
        [FromQuery] int pageSize = 50,
        CancellationToken cancellationToken = default)
    {
        var query = new GetArAnalysisClaimDetailsQuery(sessionId, pageNumber, pageSize);
        var result = await _sender.Send(query, cancellationToken);

        if (result.IsSuccess)
            return Ok(result.Value);

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");

        return ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    /// <summary>
    /// Follows the GetSession result mapping: the diagnostics DTO on success, 404 for NotFound, and
    /// a generic 400 otherwise.
    /// </summary>
    [HttpGet("{sessionId:guid}/diagnostics")]
    [ProducesResponseType(typeof(ArAnalysisDiagnosticsDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<ArAnalysisDiagnosticsDto>> GetDiagnostics(Guid sessionId, CancellationToken cancellationToken)
    {
        var query = new GetArAnalysisDiagnosticsQuery(sessionId);
        var result = await _sender.Send(query, cancellationToken);

        if (result.IsSuccess)
            return Ok(result.Value);

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");

        return ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    /// <summary>
    /// Single delete through DeleteArAnalysisSessionCommand. BulkDelete reuses the same command for
    /// each id. Failures other than NotFound lose the handler's errors and get one fixed 400.
    /// </summary>
    [HttpDelete("{sessionId:guid}")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DeleteSession(Guid sessionId, CancellationToken cancellationToken)
    {
        var result = await _sender.Send(new DeleteArAnalysisSessionCommand(sessionId), cancellationToken);
        if (result.IsSuccess)
        {
            HttpContext.Items["ApiResponse.Message"] = "Session deleted successfully.";
            return Ok();
        }

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");

        return ControllerResponseHelpers.BadRequestWithDetail("Failed to delete session.");
    }

    /// <summary>
    /// The log types are written with fully qualified names because their namespace has no using
    /// directive at the top of the file.
    /// </summary>
    [HttpGet("{sessionId:guid}/log")]
    [ProducesResponseType(typeof(MeldaLix.Application.InsuranceArAnalysis.Queries.GetSessionLog.ArSessionLogResponseDto), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<ActionResult<MeldaLix.Application.InsuranceArAnalysis.Queries.GetSessionLog.ArSessionLogResponseDto>> GetSessionLog(
        Guid sessionId,
        CancellationToken cancellationToken)
    {
        var query = new MeldaLix.Application.InsuranceArAnalysis.Queries.GetSessionLog.GetSessionLogQuery(sessionId);
        var result = await _sender.Send(query, cancellationToken);

        if (result.IsSuccess)
            return Ok(result.Value);

        if (result.Status == Ardalis.Result.ResultStatus.NotFound)
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");

        return ControllerResponseHelpers.BadRequestWithDetail("Invalid request.");
    }

    /// <summary>
    /// Streams a stored session file located through the session's event records. It reads the
    /// database and file storage directly, through services injected into this action, instead of
    /// sending a MediatR request.
    /// </summary>
    [HttpGet("{sessionId:guid}/files/download")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> DownloadSessionFile(
        Guid sessionId,
        [FromQuery] ArSessionFileKind fileKind,
        [FromQuery] string fileName,
        [FromServices] IApplicationDbContext db,
        [FromServices] IFileStorageService fileStorage,
        [FromServices] ICurrentUserContextService userContext,
        CancellationToken cancellationToken)
    {
        // A blank name is rejected up front because the event lookup below matches the file name
        // exactly.
        if (string.IsNullOrWhiteSpace(fileName))
        {
            return ControllerResponseHelpers.BadRequestWithDetail("fileName is required.");
        }

        // Read without change tracking, since the session is only checked for existence and for
        // its OrganizationId.
        var session = await db.ARAnalysisSessions
            .AsNoTracking()
            .FirstOrDefaultAsync(s => s.Id == sessionId, cancellationToken);
        if (session is null)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");
        }

        // The organization comes from the current user when the user exists and has one. Otherwise
        // it comes from the current organization provider. If neither yields a value, orgId is
        // null and the request ends in a 404.
        var user = await userContext.GetCurrentUserAsync(cancellationToken);
        var orgId = user?.OrganizationId ?? await _currentOrg.GetCurrentOrganizationIdAsync(cancellationToken);
        // A session belonging to another organization gets the same Session not found text as a
        // missing one, so the response does not show that the id exists.
        if (orgId is null || orgId != session.OrganizationId)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("Session not found.");
        }

        // Several events can record the same kind and name, and only events with a storage path
        // qualify. Sorting by OccurredAt descending serves the newest one: if report.xlsx was
        // logged with path A and later with path B, path B is read.
        var ev = await db.ARAnalysisSessionEvents
            .AsNoTracking()
            .Where(e => e.ARAnalysisSessionId == sessionId && e.FileKind == fileKind && e.FileName == fileName
                        && e.FileStoragePath != null)
            .OrderByDescending(e => e.OccurredAt)
            .FirstOrDefaultAsync(cancellationToken);

        // The query already excludes null paths. This check also turns away an empty path before
        // storage is asked to open it.
        if (ev is null || string.IsNullOrEmpty(ev.FileStoragePath))
        {
            return ControllerResponseHelpers.NotFoundWithDetail("File not found for this session.");
        }

        // A null stream from storage is reported as a file that could not be opened. A stream that
        // does open is handed to File, and ASP.NET Core's FileStreamResult disposes it after
        // writing the response.
        var stream = await fileStorage.OpenReadAsync(ev.FileStoragePath, cancellationToken);
        if (stream is null)
        {
            return ControllerResponseHelpers.NotFoundWithDetail("File could not be opened.");
        }

        // The content type is always application/octet-stream, and the download name is the
        // requested fileName rather than anything read from storage.
        return File(stream, "application/octet-stream", fileName);
    }

    /// <summary>
    /// Deletes sessions one at a time, each through the same command as DeleteSession. A failure
    /// does not stop the loop. With ids A, B and C where B fails, A and C are still deleted and the
    /// response is a 400 reading Failed to delete session B.
    /// </summary>
    [HttpPost("bulk-delete")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    public async Task<IActionResult> BulkDelete([FromBody] Models.BulkDeleteRequest request, CancellationToken cancellationToken)
    {
        var errors = new List<string>();
        foreach (var id in request.Ids)
        {
            var result = await _sender.Send(new DeleteArAnalysisSessionCommand(id), cancellationToken);
            if (!result.IsSuccess)
                errors.Add($"Failed to delete session {id}.");
        }

        // All failure texts are joined with spaces into a single 400 detail. The successful
        // deletions in the same request are not reported.
        if (errors.Count > 0)
            return ControllerResponseHelpers.BadRequestWithDetail(string.Join(" ", errors));

        // Reached only when no delete failed, so the count equals the number of requested ids,
        // duplicates included.
        HttpContext.Items["ApiResponse.Message"] = $"{request.Ids.Count} session(s) deleted successfully.";
        return Ok();
    }

    /// <summary>
    /// Body for EstimateRecoveryServiceValue. Tiers may be null, and the null is forwarded to the
    /// command as is.
    /// </summary>
    public record EstimateRecoveryServiceValueRequest(IReadOnlyList<RecoveryFeeTierInput>? Tiers);
    /// <summary>
    /// Body for SubmitInputs, which carries the single decimal that SubmitArAnalysisInputsCommand
    /// receives.
    /// </summary>
    public record SubmitArAnalysisInputsRequest(decimal CommercialMedicareMultiplierPct);
    /// <summary>
    /// Body for SetFsMode. CommercialInStrategy is nullable and is forwarded without a default.
    /// </summary>
    public record SetFsModeRequest(FeeScheduleApplicationMode Mode, CommercialInStrategy? CommercialInStrategy);
}
