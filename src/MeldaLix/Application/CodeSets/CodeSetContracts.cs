namespace MeldaLix.Application.CodeSets;

/// <summary>
/// The fields a client sends to create or update a code-set or billing-rule row (and an import row fills);
/// they are copied by name onto the entity. Required text, known enum values and the unique key are checked for every set.
/// </summary>
public abstract record CodeSetFields
{
    public bool IsActive { get; init; } = true;

    /// <summary>Rules of one set beyond the shared checks: (field, message) per fault.</summary>
    public virtual IEnumerable<(string Field, string Message)> Rules() => [];
}

/// <summary>A request about one row of the caller's organization.</summary>
public interface ICodeSetItemRequest
{
    Guid Id { get; }
}

/// <summary>The search, sort, paging and active filter that every code-set list takes.</summary>
public interface ICodeSetListQuery
{
    bool? IsActive { get; }
    string? Search { get; }
    string? SearchField { get; }
    string? SearchFields => null;
    string? SortBy { get; }
    string? SortOrder { get; }
    int PageNumber { get; }
    int PageSize { get; }
}

/// <summary>Key and audit fields of every code-set DTO; the rest are filled by name from the entity.</summary>
public abstract class CodeSetDto
{
    public Guid Id { get; set; }
    public bool IsActive { get; set; }
    public DateTime CreatedAt { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public string? UpdatedBy { get; set; }
}
