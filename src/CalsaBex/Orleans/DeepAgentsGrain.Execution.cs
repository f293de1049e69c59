/*
 * Streams a DeepAgents prompt back as a sequence of responses. The two public entry points build a
 * read-only or an edit request and pass it to SendAsync. The explicit IExecutorStreamGrain members
 * wrap each response in an envelope tagged with the DeepAgents provider and model names. SendAsync
 * opens a run context, fills in missing grain state, picks a provider and clears the per-run
 * segment and tool tracking that BuildChunkResponse relies on. It then streams provider chunks and
 * persists state after each emitted response, while the linked source in _cancellationTokenSource
 * lets CancelAsync stop the run.
 */
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using CalsaBex.ClaudeHelper.AI.Models;
using CalsaBex.ClaudeHelper.Utils;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

public partial class DeepAgentsGrain
{
    public IAsyncEnumerable<DeepAgentsResponse> ExecuteCommandStreamAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogInformation(
            "Executing DeepAgents command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);

        // The request is built from grain state when this method is called, but SendAsync's body,
        // including EnsureStateInitializedAsync, only runs once the caller starts enumerating;
        // OnActivateAsync has already filled that state in.
        var request = BuildRequest(command, false, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, token);
    }

    public IAsyncEnumerable<DeepAgentsResponse> RunEditAsync(
        string command,
        string? heroId = null,
        string? executionMessageId = null,
        string? systemMessage = null,
        Dictionary<string, string>? requestSettings = null,
        CancellationToken token = default)
    {
        _logger.LogInformation(
            "Executing DeepAgents edit command {Command} with streaming for cession {CessionId}",
            command,
            _state.State.CessionId.Value);

        var request = BuildRequest(command, true, heroId, executionMessageId, systemMessage, requestSettings);
        return SendAsync(request, heroId, token);
    }

    /// <summary>
    /// The EnumeratorCancellation attribute merges this token with any token the caller supplies
    /// through WithCancellation, so either one reaches ExecuteCommandStreamAsync and the provider.
    /// </summary>
    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.ExecuteStreamAsync(
        string message,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        await foreach (var response in ExecuteCommandStreamAsync(message, heroId, executionMessageId, systemMessage, requestSettings, token))
        {
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = response,
                ProviderName = AIProviderType.DeepAgentsCli.ToString(),
                ModelName = "deepagents-cli",
                DebugPlatform = "deepagents"
            };
        }
    }

    async IAsyncEnumerable<ExecutorStreamEnvelope> IExecutorStreamGrain.RunEditAsync(
        string message,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token,
        string? executionMessageId,
        string? systemMessage,
        Dictionary<string, string>? requestSettings)
    {
        await foreach (var response in RunEditAsync(message, heroId, executionMessageId, systemMessage, requestSettings, token))
        {
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = response,
                ProviderName = AIProviderType.DeepAgentsCli.ToString(),
                ModelName = "deepagents-cli",
                DebugPlatform = "deepagents"
            };
        }
    }

    private async IAsyncEnumerable<DeepAgentsResponse> SendAsync(
        AIRequest request,
        string? heroId,
        [EnumeratorCancellation] CancellationToken token = default)
    {
        var runContext = await AgentRunScopeOpener.BuildAsync(
            _serviceProvider,
            _state.State.SessionId,
            _state.State.WorkingDirectory,
            _logger,
            token);
        // Declared with using, so the scope is disposed when the iterator completes, throws or is
        // disposed early by the consumer.
        using var runContextScope = AgentRunContextScope.Push(runContext);

        await EnsureStateInitializedAsync(token);
        var provider = await ResolveDeepAgentsProviderAsync(heroId, token);
        var startedAt = DateTime.UtcNow;
        var statsTracker = new ExecutorStatisticsTracker(request, AIProviderType.DeepAgentsCli.ToString(), _serviceProvider, _logger);
        // These fields live on the grain and carry over between runs, so they are cleared here;
        // otherwise segment text or tool states from an earlier run would suppress or reject
        // chunks in this one.
        _toolLifecycle.Reset();
        _responseSegmentVisibleText.Clear();
        _responseSegmentsWithTextDelta.Clear();
        _lastResponseSegmentId = null;

        // Create CancellationTokenSource that can be cancelled via CancelAsync()
        // Linked to the caller's token so that either the caller or CancelAsync stops the provider
        // stream. It replaces the previous source in the field because only the latest run can be
        // cancelled by CancelAsync; each run disposes its own source when it ends.
        var runCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token);
        _cancellationTokenSource = runCancellationTokenSource;

        try
        {
            await foreach (var chunk in provider.SendMessageAsync(request, null, runCancellationTokenSource.Token))
            {
                statsTracker.Observe(chunk);
                var response = BuildChunkResponse(chunk, startedAt);
                // BuildChunkResponse returns null for ignored chunk types and rejected tool
                // transitions; those chunks still count toward statistics but are neither
                // persisted nor yielded.
                if (response != null)
                {
                    // State is written before the yield, so MessageCount counts only emitted
                    // responses. The write uses the run token, so CancelAsync can also interrupt
                    // it.
                    _state.State.MessageCount++;
                    _state.State.LastActivityAt = DateTime.UtcNow;
                    await _state.WriteStateAsync(runCancellationTokenSource.Token);
                    yield return response;
                }
            }

            // Reached only when the provider stream ends normally; cancellation, an exception or
            // an early stop by the consumer skips the statistics and final activity write.
            await statsTracker.PersistAsync(token);
            _state.State.LastActivityAt = DateTime.UtcNow;
            await _state.WriteStateAsync(runCancellationTokenSource.Token);
        }
        finally
        {
            // A newer run may already have replaced the field, so it is cleared only if it still
            // holds this run's source.
            if (ReferenceEquals(_cancellationTokenSource, runCancellationTokenSource))
            {
                _cancellationTokenSource = null;
            }

            runCancellationTokenSource.Dispose();
        }
    }
}
