using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Internal mapping seam for executor streams. This exists so handler code can
/// depend on behavior instead of a concrete executor mapper class.
/// </summary>
internal interface IExecutorStreamMapper
{
    /// <summary>
    /// Handles the envelope stream form of executor output.
    /// </summary>
    IAsyncEnumerable<SessionMessage> MapExecutorStreamAsync(
        IAsyncEnumerable<ExecutorStreamEnvelope> responseStream,
        MessageHeroSnapshotDto heroSnapshot,
        CancellationToken token);

    /// <summary>
    /// Handles a stream of ClaudeCodeResponse items.
    /// </summary>
    IAsyncEnumerable<SessionMessage> MapClaudeResponsesAsync(
        IAsyncEnumerable<ClaudeCodeResponse> responseStream,
        MessageHeroSnapshotDto heroSnapshot,
        CancellationToken token);

    /// <summary>
    /// The provider, model and platform names are passed in alongside the raw ExecutorResponse
    /// stream.
    /// </summary>
    IAsyncEnumerable<SessionMessage> MapExecutorResponsesAsync(
        IAsyncEnumerable<ExecutorResponse> responseStream,
        string providerName,
        string modelName,
        string debugPlatform,
        MessageHeroSnapshotDto heroSnapshot,
        CancellationToken token);
}

/// <summary>
/// Runs the shared hero bubble lifecycle while a task message is actively
/// streaming. This exists so the same orchestration can wrap any
/// ExecutorGrain or native Claude cutover path.
/// </summary>
internal interface IExecutorGrainFactory
{
    /// <summary>
    /// Grains are resolved per executor type and CessionId.
    /// </summary>
    IExecutorStreamGrain GetExecutorGrain(AIProviderType executorType, CessionId cessionId);

    string ResolveProviderName(AIProviderType executorType);

    Task CancelExecutorAsync(AIProviderType executorType, CessionId cessionId);

    /// <summary>
    /// The stream mapper is passed per call, so this method does not fix a concrete mapper.
    /// Interactive user input is off unless requested.
    /// </summary>
    IAsyncEnumerable<SessionMessage> CreateExecutorSessionMessageStream(
        IExecutorStreamGrain executorGrain,
        AIProviderType executorType,
        PendingMessage pendingMessage,
        string heroId,
        MessageHeroSnapshotDto heroSnapshot,
        string systemMessage,
        CancellationToken token,
        IExecutorStreamMapper streamMapper,
        bool interactiveUserInput = false);
}
