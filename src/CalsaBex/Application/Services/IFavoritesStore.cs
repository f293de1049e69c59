/*
 * Storage for favorite envelopes under a root directory, keyed by catalog id, favorite id and an
 * optional session id. It also exposes token and file-name validators and a payload size limit.
 */
#pragma warning disable CS8618
#nullable disable
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services
{
    public interface IFavoritesStore
    {
        string RootDirectoryPath { get; }
        /// <summary>
        /// Upper bound on payload size, in bytes.
        /// </summary>
        int MaxPayloadBytes { get; }

        /// <summary>
        /// Validates raw path-facing tokens before filesystem access.
        /// </summary>
        string ValidateToken(string? value, string parameterName);

        /// <summary>
        /// Validates file names, like ValidateToken does for tokens. Both return a string, so
        /// callers should use the returned value.
        /// </summary>
        string ValidateFileName(string? value, string parameterName);

        Task<IReadOnlyList<FavoriteEnvelope>> ListAsync(string catalogId, string? sessionId = null, CancellationToken cancellationToken = default);
        /// <summary>
        /// Read returns a nullable envelope, while list returns a read-only list for the catalog.
        /// </summary>
        Task<FavoriteEnvelope?> ReadAsync(string catalogId, string favoriteId, string? sessionId = null, CancellationToken cancellationToken = default);
        Task WriteAsync(FavoriteEnvelope envelope, CancellationToken cancellationToken = default);
        /// <summary>
        /// Delete takes the same keys as read and returns a bool.
        /// </summary>
        Task<bool> DeleteAsync(string catalogId, string favoriteId, string? sessionId = null, CancellationToken cancellationToken = default);
    }
}
