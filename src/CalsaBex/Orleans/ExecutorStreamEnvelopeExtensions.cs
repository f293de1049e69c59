using System.Runtime.CompilerServices;

namespace CalsaBex.Orleans;

/// <summary>
/// Wraps a typed executor response stream into the envelope stream that the session grain maps,
/// stamping every envelope with the executor's provider, model and debug platform names.
/// </summary>
internal static class ExecutorStreamEnvelopeExtensions
{
    internal static async IAsyncEnumerable<ExecutorStreamEnvelope> WrapAsExecutorEnvelopeAsync<TResponse>(
        this IAsyncEnumerable<TResponse> responses,
        string providerName,
        string modelName,
        string debugPlatform,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
        where TResponse : ExecutorResponse
    {
        await foreach (var response in responses.WithCancellation(cancellationToken))
        {
            yield return new ExecutorStreamEnvelope
            {
                Kind = ExecutorStreamEnvelopeKind.Executor,
                ExecutorResponse = response,
                ProviderName = providerName,
                ModelName = modelName,
                DebugPlatform = debugPlatform
            };
        }
    }
}
