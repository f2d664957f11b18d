/*
 * Contracts that let each participation area's command and query records feed the shared
 * ParticipationHandlers. IParticipationFields carries what a create or update writes, and
 * ParticipationFields is a ready-made record of it that the sheet import builds.
 * IParticipationListQuery lists every list filter with a default, so a query record declares only
 * the filters it supports.
 */
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.PlanParticipations;

/// <summary>The values a create or update writes; each command names its owner id in its own way.</summary>
public interface IParticipationFields
{
    Guid? OwnerId { get; }
    Guid PayerId { get; }
    Guid? PlanId { get; }
    ParticipationStatus ParticipationStatus { get; }
    DateTime? EffectiveFrom { get; }
    DateTime? EffectiveTo { get; }
    ParticipationSource Source { get; }
    bool IsActive { get; }
}

public record ParticipationFields(Guid? OwnerId, Guid PayerId, Guid? PlanId, ParticipationStatus ParticipationStatus,
    DateTime? EffectiveFrom, DateTime? EffectiveTo, ParticipationSource Source, bool IsActive) : IParticipationFields;

/// <summary>List filters; a query leaves out those it does not have.</summary>
public interface IParticipationListQuery
{
    /// <summary>
    /// Default members are visible only through the interface type. The handlers take
    /// IParticipationListQuery, so a filter that a record does not declare reads as null there.
    /// </summary>
    Guid? OwnerId => null;
    Guid? PayerId => null;
    Guid? PlanId => null;
    bool? IsActive => null;
    DateOnly? AsOfDate => null;
    string? Search => null;
    string? SearchField => null;
    string? SearchFields => null;
    string? SortBy => null;
    string? SortOrder => null;
    string? FilterOwner => null;
    string? FilterPlan => null;
    ParticipationStatus? FilterParticipationStatus => null;
    DateTime? FilterEffectiveFromFrom => null;
    DateTime? FilterEffectiveFromTo => null;
    DateTime? FilterEffectiveToFrom => null;
    DateTime? FilterEffectiveToTo => null;
    ParticipationSource? FilterSource => null;
    string? FilterCreatedBy => null;
    DateTime? FilterCreatedFrom => null;
    DateTime? FilterCreatedTo => null;
    /// <summary>
    /// An undeclared page reads as page 1 with 10 rows.
    /// </summary>
    int PageNumber => 1;
    int PageSize => 10;
}
