/*
 * Stores the process id, start time, implementation id and data directory of a managed code server
 * as indented JSON with web defaults (camelCase names, case-insensitive reading). It also reads
 * that state back and deletes it. All three operations work only by file path and share nothing
 * but the serializer options.
 */
using System.Text.Json;

namespace CalsaBex.DomainServices;

public sealed record ManagedCodeServerPidState(
    int Pid,
    DateTimeOffset StartedAtUtc,
    string ImplementationId,
    string DataDirectory)
{
    /// <summary>
    /// Computed once from ImplementationId, with "code-server" as the fallback. It is written to
    /// JSON, but since it has no setter it is rebuilt from ImplementationId on read.
    /// </summary>
    public string NormalizedImplementationId { get; } =
        CalsaBex.Application.Contracts.Dto.VsCodeServerImplementationIds.Normalize(ImplementationId, "code-server");
}

public static class ManagedCodeServerPidStateStore
{
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    public static async Task<ManagedCodeServerPidState?> ReadAsync(string path, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A missing file, or a null or empty path, yields null instead of an error.
        if (!File.Exists(path))
        {
            return null;
        }

        await using var stream = File.OpenRead(path);
        return await JsonSerializer.DeserializeAsync<ManagedCodeServerPidState>(stream, SerializerOptions, cancellationToken);
    }

    public static async Task WriteAsync(string path, ManagedCodeServerPidState state, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(path);
        ArgumentNullException.ThrowIfNull(state);
        cancellationToken.ThrowIfCancellationRequested();

        // A bare file name has no directory part, so no directory is created for it.
        var directory = Path.GetDirectoryName(path);
        if (!string.IsNullOrWhiteSpace(directory))
        {
            Directory.CreateDirectory(directory);
        }

        // File.Create truncates any existing file, so each write fully replaces the previous
        // state.
        await using var stream = File.Create(path);
        await JsonSerializer.SerializeAsync(stream, state, SerializerOptions, cancellationToken);
        await stream.FlushAsync(cancellationToken);
    }

    public static Task DeleteIfExistsAsync(string path, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        if (File.Exists(path))
        {
            File.Delete(path);
        }

        return Task.CompletedTask;
    }
}
