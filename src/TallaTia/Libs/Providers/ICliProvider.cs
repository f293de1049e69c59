using TallaTia.Libs.Core.Transport;

namespace TallaTia.Libs.Providers;

/// <summary>
/// Drives one coding-agent command-line tool: runs a prompt with the given options and streams
/// what the tool reports as <see cref="CliMessage"/>s.
/// </summary>
public interface ICliProvider<in TOptions> : IAsyncDisposable
{
    IAsyncEnumerable<CliMessage> ExecuteAsync(TOptions options, string prompt, CancellationToken cancellationToken = default);

    /// <summary>
    /// Checks that the tool starts and answers its protocol's handshake.
    /// </summary>
    Task<CliPingResult> PingAsync(CancellationToken cancellationToken = default);
}

public sealed record CliPingResult(bool Success, string? ErrorMessage = null, string? Version = null);
