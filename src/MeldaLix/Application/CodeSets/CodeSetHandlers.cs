/*
 * Provides the generic handlers behind every code-set area: list, get by Id, create, update and
 * two kinds of delete, each closed by an area in one line. The base class resolves the caller's
 * organization on each call and reaches rows through OwnedAsync, so another organization's Id
 * reads as missing. Create and update share SaveAsync, which copies the command onto the entity
 * through CodeSetModel, checks it and saves. The two delete handlers share DeleteAsync and differ
 * only in whether the outcome is thrown or returned.
 */
using Ardalis.Result;
using MediatR;
using MeldaLix.Application.Common.Exceptions;
using MeldaLix.Application.Common.Interfaces;
using MeldaLix.Application.Common.Models;
using MeldaLix.Application.Entities;
using MeldaLix.Application.Payers.Models;
using MeldaLix.Domain.Common;
using Microsoft.EntityFrameworkCore;

namespace MeldaLix.Application.CodeSets;

/// <summary>
/// The handlers all code sets and billing rules share; each area closes them over its own requests in one line.
/// Rows belong to the caller's organization; a missing row throws NotFoundException, faulty fields ValidationException.
/// </summary>
public abstract class CodeSetHandler<TEntity>(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    where TEntity : CodeSetEntity
{
    /// <summary>
    /// This needs the context to be a DbContext; otherwise the cast throws InvalidCastException.
    /// </summary>
    protected DbSet<TEntity> Table => ((DbContext)db).Set<TEntity>();

    /// <summary>
    /// A null organization ends the request with ForbiddenAccessException before any data is read.
    /// </summary>
    protected async Task<Guid> OrganizationIdAsync(CancellationToken cancellationToken) =>
        await currentOrg.GetCurrentOrganizationIdAsync(cancellationToken)
        ?? throw new ForbiddenAccessException("Organization context required.");

    /// <summary>
    /// This only builds the query; nothing is read until the caller runs it.
    /// </summary>
    protected async Task<IQueryable<TEntity>> OwnedAsync(CancellationToken cancellationToken)
    {
        var orgId = await OrganizationIdAsync(cancellationToken);
        return Table.Where(e => e.OrganizationId == orgId);
    }

    protected async Task<TEntity?> FindAsync(Guid id, CancellationToken cancellationToken) =>
        await (await OwnedAsync(cancellationToken)).FirstOrDefaultAsync(e => e.Id == id, cancellationToken);

    /// <summary>
    /// Names the entity type and the Id that was not found.
    /// </summary>
    protected static NotFoundException NotFound(Guid id) => new(typeof(TEntity).Name, id);

    /// <summary>Copies the fields, checks them and the unique key, and saves.</summary>
    protected async Task SaveAsync(CodeSetFields fields, TEntity entity, CancellationToken cancellationToken)
    {
        // Copying comes first because the checks read the entity's trimmed values, not the raw
        // command.
        CodeSetModel<TEntity>.Apply(fields, entity);
        var errors = CodeSetModel<TEntity>.Check(entity).Concat(fields.Rules()).ToList();
        // The key lookup runs only on otherwise valid input. SameKey leaves out the entity's own
        // Id, so an update that keeps its key does not clash with itself.
        if (errors.Count == 0 && await Table.AnyAsync(CodeSetModel<TEntity>.SameKey(entity), cancellationToken))
            errors.Add((CodeSetModel<TEntity>.Key[0].Name, CodeSetModel<TEntity>.Duplicate(entity)));
        // Messages are grouped by field name, so two faults on one field become one entry holding
        // both messages.
        if (errors.Count > 0)
            throw new ValidationException(errors.GroupBy(e => e.Field).ToDictionary(g => g.Key, g => g.Select(e => e.Message).ToArray()));
        await db.SaveChangesAsync(cancellationToken);
    }

    /// <summary>Deletes a row unless other records point at it.</summary>
    protected async Task<Result> DeleteAsync(Guid id, CancellationToken cancellationToken)
    {
        // The lookup is scoped, so a missing row and another organization's row both give
        // NotFound.
        var entity = await FindAsync(id, cancellationToken);
        if (entity is null)
            return Result.NotFound();
        // Any positive count returns Conflict naming the count, and the row stays.
        var uses = await ReferenceCounter.CountAsync<TEntity>(db, id, cancellationToken);
        if (uses > 0)
            return Result.Conflict($"This record cannot be deleted because it is in use by {uses} record(s).");
        Table.Remove(entity);
        await db.SaveChangesAsync(cancellationToken);
        return Result.Success();
    }
}

/// <summary>Lists the caller's rows: the area's filters, then isActive, search, sort (default newest first) and paging.</summary>
public abstract class GetCodeSetsHandler<TQuery, TEntity, TDto>(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : CodeSetHandler<TEntity>(db, currentOrg), IRequestHandler<TQuery, PaginatedList<TDto>>
    where TQuery : ICodeSetListQuery, IRequest<PaginatedList<TDto>> where TEntity : CodeSetEntity where TDto : new()
{
    /// <summary>
    /// Holds the area's own criteria; the query passed in is already limited to the caller's
    /// organization.
    /// </summary>
    protected abstract IQueryable<TEntity> Filter(IQueryable<TEntity> query, TQuery request);

    public async Task<PaginatedList<TDto>> Handle(TQuery request, CancellationToken cancellationToken)
    {
        // Filters run on entity columns before the projection. String fields are the search
        // candidates, any property except OrganizationId is a sort key, and CreatedAt is the
        // fallback sort.
        var query = Filter(await OwnedAsync(cancellationToken), request)
            .When(request.IsActive.HasValue, e => e.IsActive == request.IsActive)
            .Search(request.Search, request.SearchField, request.SearchFields, CodeSetModel<TEntity>.SearchFields)
            .Sort(request.SortBy, request.SortOrder, CodeSetModel<TEntity>.SortKeys, e => e.CreatedAt)
            .Select(CodeSetModel<TEntity>.Projection<TDto>());
        return await PaginatedList<TDto>.CreateAsync(query, request.PageNumber, request.PageSize, cancellationToken);
    }
}

public abstract class GetCodeSetByIdHandler<TQuery, TEntity, TDto>(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : CodeSetHandler<TEntity>(db, currentOrg), IRequestHandler<TQuery, TDto>
    where TQuery : ICodeSetItemRequest, IRequest<TDto> where TEntity : CodeSetEntity where TDto : new()
{
    /// <summary>
    /// The projection runs in the query, so only DTO columns are read. If no owned row has the Id,
    /// NotFoundException is thrown.
    /// </summary>
    public async Task<TDto> Handle(TQuery request, CancellationToken cancellationToken) =>
        await (await OwnedAsync(cancellationToken)).Where(e => e.Id == request.Id)
            .Select(CodeSetModel<TEntity>.Projection<TDto>()).FirstOrDefaultAsync(cancellationToken)
        ?? throw NotFound(request.Id);
}

public abstract class CreateCodeSetHandler<TCommand, TEntity>(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : CodeSetHandler<TEntity>(db, currentOrg), IRequestHandler<TCommand, Guid>
    where TCommand : CodeSetFields, IRequest<Guid> where TEntity : CodeSetEntity, new()
{
    public async Task<Guid> Handle(TCommand request, CancellationToken cancellationToken)
    {
        // The organization comes from the caller, never from the command. Apply copies only the
        // entity's declared fields and IsActive, so OrganizationId is not overwritten.
        var entity = new TEntity { OrganizationId = await OrganizationIdAsync(cancellationToken) };
        // The entity is added before SaveAsync so that save inserts it.
        Table.Add(entity);
        await SaveAsync(request, entity, cancellationToken);
        return entity.Id;
    }
}

public abstract class UpdateCodeSetHandler<TCommand, TEntity>(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : CodeSetHandler<TEntity>(db, currentOrg), IRequestHandler<TCommand>
    where TCommand : CodeSetFields, ICodeSetItemRequest, IRequest where TEntity : CodeSetEntity
{
    /// <summary>
    /// A missing row throws NotFoundException before anything is copied.
    /// </summary>
    public async Task Handle(TCommand request, CancellationToken cancellationToken) =>
        await SaveAsync(request, await FindAsync(request.Id, cancellationToken) ?? throw NotFound(request.Id), cancellationToken);
}

/// <summary>Delete for the controllers that discard the outcome: a missing row is 404, a row in use 400.</summary>
public abstract class DeleteCodeSetHandler<TCommand, TEntity>(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : CodeSetHandler<TEntity>(db, currentOrg), IRequestHandler<TCommand>
    where TCommand : ICodeSetItemRequest, IRequest where TEntity : CodeSetEntity
{
    public async Task Handle(TCommand request, CancellationToken cancellationToken)
    {
        var result = await DeleteAsync(request.Id, cancellationToken);
        // An unknown Id becomes NotFoundException. A row in use becomes a ValidationException on
        // Id carrying the conflict message.
        if (result.Status == ResultStatus.NotFound)
            throw NotFound(request.Id);
        if (!result.IsSuccess)
            throw new ValidationException(nameof(request.Id), result.Errors.First());
    }
}

/// <summary>Delete for the controllers that map the Result (404 / 409).</summary>
public abstract class DeleteCodeSetResultHandler<TCommand, TEntity>(IApplicationDbContext db, ICurrentOrganizationIdProvider currentOrg)
    : CodeSetHandler<TEntity>(db, currentOrg), IRequestHandler<TCommand, Result>
    where TCommand : ICodeSetItemRequest, IRequest<Result> where TEntity : CodeSetEntity
{
    /// <summary>
    /// Returns DeleteAsync's Result unchanged for the controller to map.
    /// </summary>
    public Task<Result> Handle(TCommand request, CancellationToken cancellationToken) => DeleteAsync(request.Id, cancellationToken);
}
