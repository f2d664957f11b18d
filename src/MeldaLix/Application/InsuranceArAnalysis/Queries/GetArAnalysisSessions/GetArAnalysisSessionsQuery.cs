/*
 * Lists the sessions of the caller's organization with optional filters, free-text search, sorting
 * and paging, all composed into one database query. Each filter narrows the query in turn, and
 * search ORs across the chosen columns. Sorting and paging are applied last, and the rows are then
 * projected to list items.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.CodeSets;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.InsuranceArAnalysis.Common;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Domain.Enums;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.InsuranceArAnalysis.Queries.GetArAnalysisSessions;

public record GetArAnalysisSessionsQuery(Guid? OrganisationId, ArAnalysisSessionStatus? Status, string? Search, DateTimeOffset? From, DateTimeOffset? To,
    string? SearchField, string? SearchFields, string? SortBy, string? SortOrder, string? FilterPracticeName, string? FilterProcessedBy,
    DateTimeOffset? FilterProcessedFrom, DateTimeOffset? FilterProcessedTo, int PageNumber, int PageSize)
    : IRequest<Result<PaginatedList<ArAnalysisSessionListItemDto>>>;

public record ArAnalysisSessionListItemDto(Guid SessionId, string PracticeName, ArSourceType SourceType, ArAnalysisSessionStatus Status,
    ArAnalysisPipelineStage CurrentStage, bool AwaitingAction, string? IntakeFileName, DateTimeOffset CreatedAt, string? CreatedBy,
    DateTimeOffset? ProcessedAt, string? ProcessedBy);

public class GetArAnalysisSessionsQueryHandler(ArWorkspace ws)
    : IRequestHandler<GetArAnalysisSessionsQuery, Result<PaginatedList<ArAnalysisSessionListItemDto>>>
{
    public async Task<Result<PaginatedList<ArAnalysisSessionListItemDto>>> Handle(GetArAnalysisSessionsQuery r, CancellationToken ct)
    {
        var own = await ws.OrganizationIdAsync(ct);
        // A requested organization id must match the caller's own. Any other value, or no current
        // organization, gives Forbidden rather than an empty list.
        if (own is null || (r.OrganisationId is { } asked && asked != own)) return Result.Forbidden();
        var q = ws.Db.ARAnalysisSessions.AsNoTracking().Where(s => s.OrganizationId == own);
        if (r.Status is { } status) q = q.Where(s => s.Status == status);
        // Lower bounds are inclusive and compared in UTC.
        if (r.From is { } from) q = q.Where(s => s.CreatedAt >= from.ToUniversalTime());
        // The upper bound is exclusive and comes from CreatedEnd applied to the UTC value of the
        // request date.
        if (r.To is { } to) q = q.Where(s => s.CreatedAt < new DateTimeOffset(CodeSetQueryExtensions.CreatedEnd(to.UtcDateTime)));
        // These processed-date bounds compare against the nullable ProcessedAt column.
        if (r.FilterProcessedFrom is { } pf) q = q.Where(s => s.ProcessedAt >= pf.ToUniversalTime());
        if (r.FilterProcessedTo is { } pt) q = q.Where(s => s.ProcessedAt < new DateTimeOffset(CodeSetQueryExtensions.CreatedEnd(pt.UtcDateTime)));
        // ILike matches case-insensitively against the pattern built by QueryHelpers.Like.
        if (!string.IsNullOrWhiteSpace(r.FilterPracticeName)) q = q.Where(s => EF.Functions.ILike(s.PracticeName, QueryHelpers.Like(r.FilterPracticeName)));
        if (!string.IsNullOrWhiteSpace(r.FilterProcessedBy)) q = q.Where(s => s.ProcessedBy != null && EF.Functions.ILike(s.ProcessedBy, QueryHelpers.Like(r.FilterProcessedBy)));
        if (!string.IsNullOrWhiteSpace(r.Search))
        {
            var f = QueryHelpers.Fields(r.SearchField, r.SearchFields);
            var p = QueryHelpers.Like(r.Search);
            // With no fields named, the search covers all four columns; otherwise only the named
            // keys are searched, compared as lower-case names.
            bool all = f.Count == 0, practice = all || f.Contains("practicename"), created = all || f.Contains("createdby"),
                processed = all || f.Contains("processedby"), intake = all || f.Contains("intakefilename");
            // The flags are fixed before the query runs, so columns that were not chosen drop out
            // of the OR, and null columns are skipped before ILike.
            q = q.Where(s => (practice && EF.Functions.ILike(s.PracticeName, p)) || (created && s.CreatedBy != null && EF.Functions.ILike(s.CreatedBy, p))
                || (processed && s.ProcessedBy != null && EF.Functions.ILike(s.ProcessedBy, p))
                || (intake && s.IntakeFileName != null && EF.Functions.ILike(s.IntakeFileName, p)));
        }
        // Sort keys are matched case-insensitively, and SortOrder sets the direction; an unknown
        // or missing key falls back to newest created first.
        q = (r.SortBy ?? "").ToLowerInvariant() switch
        {
            "practicename" => QueryHelpers.Sort(q, s => s.PracticeName, r.SortOrder),
            "status" => QueryHelpers.Sort(q, s => s.Status, r.SortOrder),
            "currentstage" => QueryHelpers.Sort(q, s => s.Stage, r.SortOrder),
            "createdat" => QueryHelpers.Sort(q, s => s.CreatedAt, r.SortOrder),
            "createdby" => QueryHelpers.Sort(q, s => s.CreatedBy, r.SortOrder),
            "processedat" => QueryHelpers.Sort(q, s => s.ProcessedAt, r.SortOrder),
            "processedby" => QueryHelpers.Sort(q, s => s.ProcessedBy, r.SortOrder),
            _ => q.OrderByDescending(s => s.CreatedAt)
        };
        // Projection happens inside the query, so only the list columns are read. PaginatedList
        // receives the page number and size exactly as requested.
        return await PaginatedList<ArAnalysisSessionListItemDto>.CreateAsync(q.Select(s => new ArAnalysisSessionListItemDto(s.Id, s.PracticeName,
            s.SourceType, s.Status, s.Stage, s.AwaitingAction, s.IntakeFileName, s.CreatedAt, s.CreatedBy, s.ProcessedAt, s.ProcessedBy)),
            r.PageNumber, r.PageSize, ct);
    }
}
