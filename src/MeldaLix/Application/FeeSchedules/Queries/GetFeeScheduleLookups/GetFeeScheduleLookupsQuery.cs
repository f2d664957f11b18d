/*
 * Returns the option lists a fee schedule screen needs. The enum lists come from
 * ReferenceDataItemDto.FromEnum, and the search and sort field lists come from the key sets of the
 * schedule list handler, so they follow whatever that handler accepts.
 */
using MediatR;
using MeldaLix.Domain.Enums;

namespace MeldaLix.Application.FeeSchedules.Queries.GetFeeScheduleLookups;

public record GetFeeScheduleLookupsQuery : IRequest<FeeScheduleLookupsDto>;

/// <summary>
/// Each list is one enum or key set; SearchFields and SortFields list names only.
/// </summary>
public record FeeScheduleLookupsDto(
    List<ReferenceDataItemDto> Categories, List<ReferenceDataItemDto> GeoTypes, List<ReferenceDataItemDto> BillingTypes,
    List<ReferenceDataItemDto> CalculationModels, List<ReferenceDataItemDto> Statuses, List<ReferenceDataItemDto> PctcIndicators,
    List<ReferenceDataItemDto> LineTemplateTypes, List<ReferenceDataItemDto> SearchFields, List<ReferenceDataItemDto> SortFields);

public class GetFeeScheduleLookupsQueryHandler : IRequestHandler<GetFeeScheduleLookupsQuery, FeeScheduleLookupsDto>
{
    /// <summary>
    /// The sort list leaves out the "CreatedDate" key, and the search list takes every search key.
    /// </summary>
    public Task<FeeScheduleLookupsDto> Handle(GetFeeScheduleLookupsQuery request, CancellationToken ct) => Task.FromResult(new FeeScheduleLookupsDto(
        ReferenceDataItemDto.FromEnum<FeeScheduleCategory>(), ReferenceDataItemDto.FromEnum<FeeScheduleGeoType>(),
        ReferenceDataItemDto.FromEnum<BillingType>(), ReferenceDataItemDto.FromEnum<CalculationModel>(),
        ReferenceDataItemDto.FromEnum<FeeScheduleStatus>(), ReferenceDataItemDto.FromEnum<PctcIndicator>(),
        ReferenceDataItemDto.FromEnum<FeeScheduleLinesTemplateType>(),
        ReferenceDataItemDto.FromNames(GetFeeSchedules.GetFeeSchedulesQueryHandler.SearchFields.Keys.ToArray()),
        ReferenceDataItemDto.FromNames(GetFeeSchedules.GetFeeSchedulesQueryHandler.SortKeys.Keys.Where(k => k != "CreatedDate").ToArray())));
}
