/*
 * Turns one execution's stream of executor responses into session messages. Steer outcomes, agent
 * work snapshots and user question state changes go to handlers here. Every other response goes to
 * a batch mapper that shares one text aggregator, one tool result id set and one tool window
 * tracker for the whole stream. When the source ends or throws, buffered output is flushed first.
 * Only after that is any captured failure rethrown.
 */
using SessionMessage = CalsaBex.DomainServices.SessionMessage;
using System.Runtime.ExceptionServices;
using Orleans;
using CalsaBex.Models;
using System.Runtime.CompilerServices;

namespace CalsaBex.Orleans;

internal partial class SessionGrain : Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    private async IAsyncEnumerable<SessionMessage> TransformStreamAsync(
        IAsyncEnumerable<ExecutorResponse> responseStream,
        string providerName,
        string modelName,
        string debugPlatform,
        MessageHeroSnapshotDto heroSnapshot,
        string executionMessageId,
        [EnumeratorCancellation] CancellationToken token)
    {
        // Lives for the whole stream so tool result ids seen in one batch stay known in later
        // ones; ordinal comparison keeps ids that differ only by case distinct.
        var toolResultIds = new HashSet<string>(StringComparer.Ordinal);
        var responseAggregator = new ExecutorStreamingResponseAggregator(StreamingTextFlushThreshold);
        var toolWindowTracker = new ExecutorToolWindowTracker();
        // Holds the source's failure so the loop can stop, pending messages can still flush, and
        // the error is rethrown afterwards.
        ExceptionDispatchInfo? responseStreamFailure = null;

        await using var enumerator = responseStream.GetAsyncEnumerator(token);

        while (true)
        {
            ExecutorResponse response;
            try
            {
                if (!await enumerator.MoveNextAsync())
                {
                    break;
                }

                response = enumerator.Current;
            }
            catch (OperationCanceledException exception)
            {
                responseStreamFailure = ExceptionDispatchInfo.Capture(exception);
                break;
            }
            catch (Exception exception)
            {
                responseStreamFailure = ExceptionDispatchInfo.Capture(exception);
                break;
            }

            if (response.Type == ExecutorResponseType.SteerOutcome)
            {
                // Cancellation is checked before each handler runs, so a canceled token stops the
                // stream before the handler's work starts.
                token.ThrowIfCancellationRequested();
                // A false result means the steer outcome was not consumed, so it falls through to
                // the later checks and the batch mapper.
                if (await TryHandleSteerResponseAsync(response))
                {
                    continue;
                }
            }

            if (response.Type == ExecutorResponseType.AgentWorkSnapshot)
            {
                token.ThrowIfCancellationRequested();
                await HandleAgentWorkSnapshotAsync(response.AgentWorkSnapshot, providerName);
                continue;
            }

            if (IsUserQuestionStateChange(response))
            {
                token.ThrowIfCancellationRequested();
                await HandleUserQuestionStateChangeAsync(response.UserQuestion);
                continue;
            }

            await foreach (var message in MapExecutorResponseBatchAsync(
                     response,
                     providerName,
                     modelName,
                     debugPlatform,
                     heroSnapshot,
                     executionMessageId,
                     responseAggregator,
                     toolResultIds,
                     toolWindowTracker).WithCancellation(token))
            {
                yield return message;
            }
        }

        await foreach (var message in FlushPendingExecutorMessagesAsync(
                 responseAggregator,
                 providerName,
                 modelName,
                 debugPlatform,
                 heroSnapshot,
                 executionMessageId,
                 toolWindowTracker).WithCancellation(token))
        {
            yield return message;
        }

        // Null when the source completed normally; otherwise the stored exception is rethrown with
        // its original stack trace.
        responseStreamFailure?.Throw();
    }
}
