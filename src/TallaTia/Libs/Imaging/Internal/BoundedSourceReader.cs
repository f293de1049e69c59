/*
 * Collects a source stream into a byte array in fixed-size pooled chunks, enforcing a byte limit.
 * Seekable streams are rejected before any read when their remaining length is over the limit.
 * Every stream is also checked chunk by chunk as it is read.
 */
using System.Buffers;

namespace TallaTia.Libs.Imaging.Internal;

/// <summary>
/// Reads a source stream up to a byte limit in bounded chunks. It never reads an unbounded stream into memory,
/// and a limit failure maps to <see cref="AvifErrorCode.SourceTooLarge"/>.
/// </summary>
internal static class BoundedSourceReader
{
    /// <summary>
    /// 81920 bytes stays under the 85000-byte large object heap threshold.
    /// </summary>
    internal const int ChunkSize = 81920;

    internal static void EnsureBufferWithinLimit(long length, long maxBytes)
    {
        if (length > maxBytes)
        {
            throw Oversize(maxBytes);
        }
    }

    internal static async Task<byte[]> ReadAsync(Stream source, long maxBytes, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(source);
        if (source.CanSeek)
        {
            // Only the bytes from the current position onward count toward the limit.
            EnsureBufferWithinLimit(source.Length - source.Position, maxBytes);
        }

        var chunk = ArrayPool<byte>.Shared.Rent(ChunkSize);
        try
        {
            // A seekable stream presizes the buffer, capped at maxBytes so an oversized Length
            // cannot force a huge allocation.
            using var collected = source.CanSeek
                ? new MemoryStream((int)Math.Min(source.Length, maxBytes))
                : new MemoryStream();
            while (true)
            {
                // Rent may return a larger array, so reads are sliced to ChunkSize.
                var read = await source.ReadAsync(chunk.AsMemory(0, ChunkSize), cancellationToken).ConfigureAwait(false);
                if (read == 0)
                {
                    break;
                }

                // The check runs before the write, so collected never exceeds maxBytes; with a
                // 100-byte limit, 90 collected and 20 read, it throws. This also catches a
                // seekable stream that grew after the up-front check.
                if (collected.Length + read > maxBytes)
                {
                    throw Oversize(maxBytes);
                }

                collected.Write(chunk, 0, read);
            }

            return collected.ToArray();
        }
        finally
        {
            // The pooled buffer goes back on success, on the oversize throw and on cancellation.
            ArrayPool<byte>.Shared.Return(chunk);
        }
    }

    private static AvifConversionException Oversize(long maxBytes)
    {
        return new AvifConversionException(AvifErrorCode.SourceTooLarge, $"The source is larger than the {maxBytes}-byte input limit.");
    }
}
