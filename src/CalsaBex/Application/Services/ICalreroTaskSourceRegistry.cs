/*
 * Contracts for Calrero task sources. A synchronous registry stores source records and their
 * display order separately. An asynchronous service lists, adds, toggles, removes, refreshes and
 * reorders sources, and an enum gives each source's load state.
 */
#pragma warning disable CS8618
#nullable disable
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;

namespace CalsaBex.Application.Services
{
    /// <summary>
    /// Stores Calrero task source records together with a separate display order.
    /// </summary>
    public interface ICalreroTaskSourceRegistry
    {
        /// <summary>
        /// Root path that the registry is anchored at.
        /// </summary>
        string RootPath { get; }

        IReadOnlyList<CalreroTaskSourceRecord> List();
        CalreroTaskSourceRecord Find(string id);
        /// <summary>
        /// Expects a path that is already normalized; the signature does not imply that the lookup
        /// normalizes it.
        /// </summary>
        CalreroTaskSourceRecord FindByPath(string normalizedPath);
        /// <summary>
        /// Save returns a record, so callers should keep the returned instance rather than the
        /// argument.
        /// </summary>
        CalreroTaskSourceRecord Save(CalreroTaskSourceRecord record);
        void Remove(string id);
        /// <summary>
        /// Order is a separate list of source ids. Removing a record and saving the order are
        /// therefore distinct calls.
        /// </summary>
        IReadOnlyList<string> GetSourceOrder();
        void SaveSourceOrder(IReadOnlyList<string> sourceIds);
    }

    public interface ICalreroTaskSourceService
    {
        Task<CalreroTaskSourceListResult> ListSourcesAsync(CancellationToken cancellationToken = default);
        Task<CalreroTaskSourceOperationResult> AddSourceAsync(AddCalreroTaskSourceRequest request, CancellationToken cancellationToken = default);
        Task<CalreroTaskSourceOperationResult> SetEnabledAsync(string sourceId, bool enabled, CancellationToken cancellationToken = default);
        Task<CalreroTaskSourceOperationResult> RemoveSourceAsync(string sourceId, CancellationToken cancellationToken = default);
        /// <summary>
        /// Refresh returns the full source list, the same result type as ListSourcesAsync.
        /// </summary>
        Task<CalreroTaskSourceListResult> RefreshAsync(CancellationToken cancellationToken = default);
        /// <summary>
        /// Reordering takes a request object and returns its own order result type, not the shared
        /// operation result.
        /// </summary>
        Task<CalreroTaskSourceOrderResult> UpdateOrderAsync(CalreroTaskSourceOrderRequest request, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Load state of a Calrero task source.
    /// </summary>
    public enum CalreroTaskSourceStatus
    {
        Loaded,
        Disabled,
        Missing,
        Invalid,
        Conflict
    }
}
