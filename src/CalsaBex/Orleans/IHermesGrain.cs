using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Orleans;

/// <summary>
/// Grain interface for executing Hermes commands.
/// Uses GrainId = executionMessageId for 1:1 mapping without extra state.
/// </summary>
[Alias("CalsaBex.Orleans.IHermesGrain")]
public interface IHermesGrain : IGrainWithStringKey
{
    /// <summary>
    /// Executes a command via Hermes and streams normalized responses.
    /// </summary>
    [Alias("ExecuteCommandStreamAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<HermesResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default);

    /// <summary>
    /// Starts an edit-capable Hermes execution while preserving the legacy stream contract.
    /// </summary>
    [Alias("RunEditAsync")]
    [ResponseTimeout("02:00:00")]
    IAsyncEnumerable<HermesResponse> RunEditAsync(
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
