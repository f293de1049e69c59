/*
 * Declares the management of task sources: listing, adding, enabling or disabling and removing one
 * by ID, refreshing, and reordering. Add, toggle and remove all return the same operation-result
 * DTO.
 */
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Application.Contracts;

public interface ICalreroTaskSourcesAppService
{
    Task<CalreroTaskSourceListResponseDto> ListAsync(CancellationToken cancellationToken);

    Task<CalreroTaskSourceOperationResponseDto> AddAsync(
        AddCalreroTaskSourceRequestDto request,
        CancellationToken cancellationToken);

    Task<CalreroTaskSourceOperationResponseDto> SetEnabledAsync(
        string sourceId,
        CalreroTaskSourceEnabledRequestDto request,
        CancellationToken cancellationToken);

    Task<CalreroTaskSourceOperationResponseDto> RemoveAsync(
        string sourceId,
        CancellationToken cancellationToken);

    /// <summary>
    /// RefreshAsync takes no source ID, so it applies to the whole set and not to a single source.
    /// </summary>
    Task<CalreroTaskSourceRefreshResponseDto> RefreshAsync(CancellationToken cancellationToken);

    Task<CalreroTaskSourceOrderResponseDto> UpdateOrderAsync(
        CalreroTaskSourceOrderRequestDto request,
        CancellationToken cancellationToken);
}
