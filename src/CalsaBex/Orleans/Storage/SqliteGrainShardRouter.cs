using System.Buffers.Binary;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Orleans.Runtime;

namespace CalsaBex.Orleans.Storage;

/// <summary>
/// Resolves Orleans grain ids to SQLite shard indexes.
/// </summary>
public class SqliteGrainShardRouter
{
    /// <summary>
    /// Resolves the shard index for a grain.
    /// </summary>
    /// <param name="grainId">The grain identifier.</param>
    /// <param name="shardCount">The total shard count.</param>
    /// <returns>The resolved shard index.</returns>
    public int ResolveShardIndex(GrainId grainId, int shardCount)
    {
        // The id's string form is the hash input, so any change to GrainId formatting would
        // re-route stored grains.
        return ResolveShardIndex(grainId.ToString(), shardCount);
    }

    /// <summary>
    /// Resolves the shard index from a normalized grain id string.
    /// </summary>
    /// <param name="grainId">The grain identifier.</param>
    /// <param name="shardCount">The total shard count.</param>
    /// <returns>The resolved shard index.</returns>
    public int ResolveShardIndex(string grainId, int shardCount)
    {
        if (shardCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(shardCount), shardCount, "Shard count must be greater than zero.");
        }

        if (string.IsNullOrWhiteSpace(grainId))
        {
            // Blank ids all land on shard 0 instead of being hashed.
            return 0;
        }

        var hashBytes = SHA256.HashData(Encoding.UTF8.GetBytes(grainId));
        // Uses the first four hash bytes big-endian, so the result does not depend on machine byte
        // order and is stable across processes, unlike string.GetHashCode.
        var value = BinaryPrimitives.ReadUInt32BigEndian(hashBytes);
        // Modulo on the unsigned value keeps the result in 0..shardCount-1 with no negative
        // outcome.
        return (int)(value % (uint)shardCount);
    }

    /// <summary>
    /// Resolves the stable shard key for a grain.
    /// </summary>
    /// <param name="grainId">The grain identifier.</param>
    /// <param name="shardCount">The total shard count.</param>
    /// <returns>The shard key.</returns>
    public string ResolveShardKey(GrainId grainId, int shardCount)
    {
        return ResolveShardKey(ResolveShardIndex(grainId, shardCount), shardCount);
    }

    /// <summary>
    /// Formats a shard key from a shard index.
    /// </summary>
    /// <param name="shardIndex">The shard index.</param>
    /// <param name="shardCount">The total shard count.</param>
    /// <returns>The shard key.</returns>
    public string ResolveShardKey(int shardIndex, int shardCount)
    {
        if (shardIndex < 0 || shardIndex >= shardCount)
        {
            throw new ArgumentOutOfRangeException(nameof(shardIndex), shardIndex, "Shard index is outside the configured range.");
        }

        // Zero-pad the shard key to the number of digits in the maximum key; See SqliteGrainShardConnectionFactory.FormatShardKey for rationale.
        var width = Math.Max(2, (shardCount - 1).ToString(CultureInfo.InvariantCulture).Length);
        return shardIndex.ToString($"D{width}", CultureInfo.InvariantCulture);
    }
}
