using System.Diagnostics;
using System.Text.Json;

namespace CalsaBex.ClaudeHelper.Configuration;

/// <summary>
/// One agent CLI process a host started: its id, its start time (to tell it from a later process
/// that reuses the id), the executable and where it ran.
/// </summary>
public sealed record CliOwnedProcessRecord(
    int Pid,
    DateTime StartedAtUtc,
    string ExecutablePath,
    string? WorkingDirectory);

/// <summary>
/// Reads and writes the owned-process state file (a JSON array of <see cref="CliOwnedProcessRecord"/>).
/// </summary>
public static class CliOwnedProcessStateFile
{
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    /// <summary>
    /// The records in the file; an absent file has none. Throws <see cref="JsonException"/> for a
    /// corrupted file.
    /// </summary>
    public static async Task<List<CliOwnedProcessRecord>> ReadAsync(string path, CancellationToken cancellationToken)
    {
        if (!File.Exists(path))
        {
            return [];
        }

        await using var stream = File.OpenRead(path);
        return await JsonSerializer.DeserializeAsync<List<CliOwnedProcessRecord>>(stream, SerializerOptions, cancellationToken).ConfigureAwait(false) ?? [];
    }

    public static async Task WriteAsync(string path, IReadOnlyList<CliOwnedProcessRecord> records, CancellationToken cancellationToken)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // A temporary file of its own, so two writers (the tracker and the Codex retry cleanup)
        // never write into the same one.
        var temporary = $"{path}.{Guid.NewGuid():N}.tmp";
        await using (var stream = File.Create(temporary))
        {
            await JsonSerializer.SerializeAsync(stream, records, SerializerOptions, cancellationToken).ConfigureAwait(false);
        }

        File.Move(temporary, path, overwrite: true);
    }

    /// <summary>
    /// The live process a record names, or null when that process is gone or the id now belongs
    /// to a process started at another time.
    /// </summary>
    public static Process? TryGetLiveProcess(CliOwnedProcessRecord record)
    {
        try
        {
            var process = Process.GetProcessById(record.Pid);
            if (!process.HasExited && Math.Abs((process.StartTime.ToUniversalTime() - record.StartedAtUtc).TotalSeconds) < 2)
            {
                return process;
            }

            process.Dispose();
        }
        catch (Exception exception) when (exception is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception)
        {
        }

        return null;
    }
}
