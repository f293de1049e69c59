using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Orleans;

/// <summary>
/// Grain interface for executing Kimi commands.
/// Uses GrainId = executionMessageId for 1:1 mapping without extra state.
/// </summary>
[Alias("CalsaBex.Orleans.IKimiGrain")]
public interface IKimiGrain : IGrainWithStringKey
{
    /// <summary>
    /// Executes a command via Kimi ACP session/prompt and streams block-level responses.
    /// ACP protocol is fundamentally request-response, not token-level streaming.
    /// </summary>
    [Alias("ExecuteCommandStreamAsync")]
    [ResponseTimeout("02:00:00")] // 2 hours
    IAsyncEnumerable<KimiResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Starts an edit-capable Kimi execution while preserving the legacy stream contract.
    /// </summary>
    [Alias("RunEditAsync")]
    [ResponseTimeout("02:00:00")] // 2 hours
    IAsyncEnumerable<KimiResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Cancels the current running execution.
    /// </summary>
    [Alias("CancelAsync")]
    [AlwaysInterleave]
    [OneWay]
    Task CancelAsync();
}
