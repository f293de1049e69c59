/*
 * Pairs an OpenCode standalone server connection with the key, directory and options it was opened
 * under. Disposal completes at once and releases nothing.
 */
using TallaTia.Libs.Providers.OpenCode;

namespace CalsaBex.ClaudeHelper.AI.Providers;

internal sealed class OpenCodeRuntimeContext : IAsyncDisposable
{
    public OpenCodeRuntimeContext(
        string runtimeKey,
        string directory,
        OpenCodeStandaloneServerOptions options,
        OpenCodeStandaloneServerConnection connection)
    {
        RuntimeKey = runtimeKey;
        Directory = directory;
        // Only options and connection are checked for null; runtimeKey and directory may be null.
        Options = options ?? throw new ArgumentNullException(nameof(options));
        Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        // These three values are copied once at construction, so later changes on the connection
        // are not seen here.
        Client = connection.Client;
        ExecutionProfile = connection.ExecutionProfile;
        OwnsRuntime = connection.OwnsRuntime;
    }

    public string RuntimeKey { get; }

    public string Directory { get; }

    public OpenCodeStandaloneServerOptions Options { get; }

    public OpenCodeStandaloneServerConnection Connection { get; }

    public OpenCodeHttpClient Client { get; }

    public string ExecutionProfile { get; }

    public bool OwnsRuntime { get; }

    /// <summary>
    /// Unlike the copied values, this reads the connection on every access.
    /// </summary>
    public OpenCodeStandaloneServerLifecycleResult LifecycleResult => Connection.LifecycleResult;

    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}
