/*
 * Persists CLI run records as JSON under a memo directory: a sessions.json index at the root, plus
 * one folder per session under "sessions" holding metadata.json, messages.json and timestamped
 * stream files. InitializeAsync should run first, because the index update reads sessions.json and
 * cannot create it. StartSessionAsync and EndSessionAsync each write a session's metadata and then
 * upsert the same record into the index. They hold a single-slot semaphore so that the index
 * read-modify-write of one cannot interleave with the other. Stream and message writes do not take
 * that semaphore, and they log failures instead of throwing.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.ClaudeHelper.Internal.Storage;

/// <summary>
/// Handles persistent storage of CLI sessions and stream data in the Memo directory
/// </summary>
public class CliMemoStorage
{
    /// <summary>
    /// Root path that every session folder and the sessions.json index are placed under.
    /// </summary>
    private readonly string _memoDirectory;
    private readonly ILogger? _logger;
    /// <summary>
    /// One-slot gate held by StartSessionAsync and EndSessionAsync around their metadata and index
    /// writes.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    /// <summary>
    /// Used for both writing and reading, so files are written with camelCase names and read back
    /// expecting the same names.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public CliMemoStorage(string memoDirectory, ILogger? logger = null)
    {
        // Null is rejected here, while an empty or relative path is accepted as given.
        _memoDirectory = memoDirectory ?? throw new ArgumentNullException(nameof(memoDirectory));
        _logger = logger;
    }

    /// <summary>
    /// Initializes the memo storage directory and ensures index file exists
    /// </summary>
    public async Task InitializeAsync()
    {
        try
        {
            if (!Directory.Exists(_memoDirectory))
            {
                Directory.CreateDirectory(_memoDirectory);
            }

            // Create sessions subdirectory
            var sessionsDir = Path.Combine(_memoDirectory, "sessions");
            if (!Directory.Exists(sessionsDir))
            {
                Directory.CreateDirectory(sessionsDir);
            }

            // Initialize sessions index if it doesn't exist
            var indexFile = Path.Combine(_memoDirectory, "sessions.json");
            // An existing index is left untouched, so calling this again keeps the sessions
            // already recorded.
            if (!File.Exists(indexFile))
            {
                var emptyIndex = new SessionsIndex();
                await WriteJsonFileAsync(indexFile, emptyIndex);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Failed to initialize memo storage directory: {Directory}", _memoDirectory);
            // Rethrown after logging, unlike the session, stream and index writers, which only
            // log.
            throw;
        }
    }

    /// <summary>
    /// Starts a new session and records it in the index
    /// </summary>
    public async Task<string> StartSessionAsync(string sessionId, IEnumerable<string>? cliArgs = null, string? workingDirectory = null)
    {
        await _semaphore.WaitAsync();
        try
        {
            // The sessionId becomes the folder name as is. Creating an existing folder succeeds,
            // so reusing an id overwrites that session's metadata.json.
            var sessionDir = Path.Combine(_memoDirectory, "sessions", sessionId);
            Directory.CreateDirectory(sessionDir);

            // EndTime, Duration and ExitCode keep their defaults until EndSessionAsync fills them
            // in.
            var metadata = new SessionMetadata
            {
                SessionId = sessionId,
                StartTime = DateTime.UtcNow,
                CliArgs = cliArgs?.ToList() ?? new List<string>(),
                WorkingDirectory = workingDirectory,
                Status = "Running"
            };

            var metadataFile = Path.Combine(sessionDir, "metadata.json");
            await WriteJsonFileAsync(metadataFile, metadata);

            // Update sessions index
            await UpdateSessionsIndexAsync(metadata);

            // Exceptions from the directory or metadata write propagate to the caller. Index
            // failures are only logged inside UpdateSessionsIndexAsync.
            return sessionDir;
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Ends a session and updates the index
    /// </summary>
    public async Task EndSessionAsync(string sessionId, int exitCode, TimeSpan duration)
    {
        await _semaphore.WaitAsync();
        try
        {
            var sessionDir = Path.Combine(_memoDirectory, "sessions", sessionId);
            var metadataFile = Path.Combine(sessionDir, "metadata.json");

            // For an id that was never started, there is no metadata file, so nothing is written
            // and the index is unchanged.
            if (File.Exists(metadataFile))
            {
                var existingMetadata = await ReadJsonFileAsync<SessionMetadata>(metadataFile);
                existingMetadata.EndTime = DateTime.UtcNow;
                // "c" is the invariant TimeSpan format; for example, 65.5 seconds becomes
                // "00:01:05.5000000".
                existingMetadata.Duration = duration.ToString(@"c");
                existingMetadata.ExitCode = exitCode;
                // Any nonzero exit code, including a negative one, is recorded as Failed.
                existingMetadata.Status = exitCode == 0 ? "Success" : "Failed";

                await WriteJsonFileAsync(metadataFile, existingMetadata);
                await UpdateSessionsIndexAsync(existingMetadata);
            }
        }
        catch (Exception ex)
        {
            // Read or write failures here are logged and swallowed; the finally block still
            // releases the semaphore.
            _logger?.LogWarning(ex, "Failed to end session: {SessionId}", sessionId);
        }
        finally
        {
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Writes input data to the session storage
    /// </summary>
    public async Task WriteInputAsync(string sessionId, string data, DateTime? timestamp = null) =>
        await WriteStreamDataAsync(sessionId, "input", data, timestamp);

    /// <summary>
    /// Writes output data to the session storage
    /// </summary>
    public async Task WriteOutputAsync(string sessionId, string data, DateTime? timestamp = null) =>
        await WriteStreamDataAsync(sessionId, "output", data, timestamp);

    /// <summary>
    /// Writes error data to the session storage
    /// </summary>
    public async Task WriteErrorAsync(string sessionId, string data, DateTime? timestamp = null) =>
        await WriteStreamDataAsync(sessionId, "error", data, timestamp, ".log");

    /// <summary>
    /// Updates the messages.json file in the session directory
    /// </summary>
    public async Task UpdateMessagesAsync(string sessionId, List<StreamData> messages)
    {
        try
        {
            var sessionDir = Path.Combine(_memoDirectory, "sessions", sessionId);
            var messagesFile = Path.Combine(sessionDir, "messages.json");

            // The whole messages.json is replaced on each call with exactly the list passed in.
            var sessionMessages = new SessionMessages
            {
                Messages = messages
            };

            await WriteJsonFileAsync(messagesFile, sessionMessages);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Failed to update messages for session: {SessionId}", sessionId);
        }
    }

    /// <summary>
    /// Writes stream data to the appropriate file
    /// </summary>
    private async Task WriteStreamDataAsync(string sessionId, string streamType, string data, DateTime? timestamp = null, string extension = ".json")
    {
        try
        {
            var sessionDir = Path.Combine(_memoDirectory, "sessions", sessionId);
            // A caller-supplied timestamp is used unchanged, without conversion to UTC; only a
            // missing one defaults to DateTime.UtcNow.
            var ts = timestamp ?? DateTime.UtcNow;
            // The name sorts chronologically by date, then time down to milliseconds, then stream
            // type, for example "..._14-03-07-250-input.json". Two writes of one type in the same
            // millisecond share a name, and the later one replaces the earlier.
            var fileName = $"{ts:yyyy-MM-dd_HH-mm-ss-fff}-{streamType}{extension}";
            var filePath = Path.Combine(sessionDir, fileName);

            // Only WriteErrorAsync passes ".log". Input and output are wrapped in a StreamData
            // record with Type upper-cased to "INPUT" or "OUTPUT".
            if (extension == ".json")
            {
                var streamData = new StreamData
                {
                    Timestamp = ts,
                    Type = streamType.ToUpper(),
                    Data = data
                };
                await WriteJsonFileAsync(filePath, streamData);
            }
            else
            {
                // For non-JSON files (like .log), write raw data directly
                await File.WriteAllTextAsync(filePath, data);
            }
        }
        catch (Exception ex)
        {
            // The session folder is not created here. Writing before StartSessionAsync fails on
            // the missing directory and ends up in this log.
            _logger?.LogWarning(ex, "Failed to write {StreamType} data for session: {SessionId}", streamType, sessionId);
        }
    }

    /// <summary>
    /// Writes object as JSON to file
    /// </summary>
    private async Task WriteJsonFileAsync<T>(string filePath, T data)
    {
        var json = JsonSerializer.Serialize(data, _jsonOptions);
        // WriteAllTextAsync replaces any existing file in full; nothing is appended.
        await File.WriteAllTextAsync(filePath, json);
    }

    /// <summary>
    /// Reads and deserializes JSON file
    /// </summary>
    private async Task<T> ReadJsonFileAsync<T>(string filePath)
    {
        var json = await File.ReadAllTextAsync(filePath);
        var result = JsonSerializer.Deserialize<T>(json, _jsonOptions);
        // A file holding the JSON literal null deserializes to null and is turned into an
        // exception here.
        return result ?? throw new InvalidOperationException($"Failed to deserialize {typeof(T).Name} from {filePath}");
    }

    /// <summary>
    /// Updates the sessions index file
    /// </summary>
    private async Task UpdateSessionsIndexAsync(SessionMetadata metadata)
    {
        try
        {
            var sessionsFile = Path.Combine(_memoDirectory, "sessions.json");
            // If sessions.json is missing or malformed, this throws and the catch below logs it.
            // The session's own metadata.json is still kept.
            var index = await ReadJsonFileAsync<SessionsIndex>(sessionsFile);

            // Find existing session or add new one
            var existingSession = index.Sessions.FirstOrDefault(s => s.SessionId == metadata.SessionId);
            // The matching entry already sits in the list, so its fields are copied over in place
            // rather than the entry being swapped out.
            if (existingSession != null)
            {
                // Update existing session
                existingSession.StartTime = metadata.StartTime;
                existingSession.EndTime = metadata.EndTime;
                existingSession.Duration = metadata.Duration;
                existingSession.CliArgs = metadata.CliArgs;
                existingSession.WorkingDirectory = metadata.WorkingDirectory;
                existingSession.Status = metadata.Status;
                existingSession.ExitCode = metadata.ExitCode;
            }
            else
            {
                // Add new session
                index.Sessions.Add(metadata);
            }

            // Keep sessions sorted by start time (most recent first)
            index.Sessions = index.Sessions.OrderByDescending(s => s.StartTime).ToList();

            // The list is re-sorted newest-first by StartTime before every save, so the file order
            // does not depend on insertion order.
            await WriteJsonFileAsync(sessionsFile, index);
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Failed to update sessions index for session: {SessionId}", metadata.SessionId);
        }
    }

    public void Dispose()
    {
        // Only the semaphore is released; no file handles stay open between calls.
        _semaphore?.Dispose();
    }
}
