using System;
using CalsaBex.Models;
using CalsaBex.Models.Messages;

namespace CalsaBex.MessageStorage.Routing;

/// <summary>
/// Session-based shard resolver.
/// All sub-sessions share the parent session identifier, so they naturally share the same shard key.
/// MessageId must not affect the shard key.
/// </summary>
public class SessionMessageShardResolver
{
    /// <summary>
    /// Produces a short hex shard key by reading the last two hex characters of id.
    /// </summary>
    public string Resolve(SessionId sessionId)
    {
        // Parse first: the "N" form always yields 32 hex chars, stable across callers.
        var guid = Guid.Parse(sessionId.Value);
        // Lowercasing keeps keys matching the lowercase hex that the file services compare and
        // build file names from.
        var hex = guid.ToString("N").ToLowerInvariant();
        var n = hex.Length;
        // The key is the last two hex characters, so there are 256 possible shards; for example, a
        // GUID ending in "3f" maps to "3f".
        var start = n - 2;
        return hex.Substring(start, n - start);
    }
}
