/*
 * Runs a provider request as a stream of messages and, when a message is judged a retryable
 * terminal failure, runs it again after a delay, within the limits in the execution snapshot.
 * ExecuteCoreWithEventsAsync is the single retry loop: ExecuteWithEventsAsync exposes its full
 * event stream, while ExecuteAsync goes through ExecuteLegacyCoreAsync, which keeps only Message
 * events. The first run always sends the original prompt; once any message marks that prompt
 * accepted, later runs send the snapshot's continuation prompt instead. Waits between runs go
 * through DelayAsync, which uses an ambient override installed by PushDelayOverride and restored
 * when the returned scope is disposed.
 */
using System.Runtime.CompilerServices;

namespace CalsaBex.ClaudeHelper.AI.Providers;

internal static class ProviderErrorAutoRetryCoordinator
{
    public const string EnglishContinuationPrompt = "lagging, try to continue your jobs according to context";
    public const string SimplifiedChineseContinuationPrompt = "刚才的处理被中断了，请根据当前上下文继续你的工作。";

    /// <summary>
    /// Null means DelayAsync falls back to Task.Delay. AsyncLocal keeps the override scoped to the
    /// current async flow, so concurrent flows each see their own value.
    /// </summary>
    private static readonly AsyncLocal<Func<TimeSpan, CancellationToken, Task>?> DelayOverride = new();

    /// <summary>
    /// Because this method is synchronous, the value it sets stays visible to the caller and to
    /// async work the caller starts afterwards. Nested scopes must be disposed innermost first,
    /// since each one restores only the value it captured.
    /// </summary>
    public static IDisposable PushDelayOverride(Func<TimeSpan, CancellationToken, Task> delayAsync)
    {
        ArgumentNullException.ThrowIfNull(delayAsync);

        var previous = DelayOverride.Value;
        DelayOverride.Value = delayAsync;
        return new DelayOverrideScope(previous);
    }

    /// <summary>
    /// Legacy prompt-only retry coordinator that yields plain messages; new callers that need
    /// retry progress should use ExecuteWithEventsAsync.
    /// </summary>
    public static IAsyncEnumerable<TMessage> ExecuteAsync<TMessage>(
        string originalPrompt,
        CalsaBex.Models.ProviderErrorAutoRetryExecutionSnapshot snapshot,
        Func<string, IAsyncEnumerable<TMessage>> executeAttemptAsync,
        Func<TMessage, ProviderErrorAutoRetryMessageEvaluation> evaluateMessage,
        Func<bool> canRetryInSameContext,
        CancellationToken cancellationToken,
        Action<TMessage>? onRetryableTerminalFailure = null,
        string? languagePreference = null)
    {
        // Arguments are checked here rather than in the iterator so that bad input throws at the
        // call itself; an async iterator body would not run until enumeration began.
        ArgumentException.ThrowIfNullOrWhiteSpace(originalPrompt);
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(executeAttemptAsync);
        ArgumentNullException.ThrowIfNull(evaluateMessage);
        ArgumentNullException.ThrowIfNull(canRetryInSameContext);

        // Adapts the parameterless check to the core's signature by ignoring whether the
        // continuation prompt would be used.
        return ExecuteLegacyCoreAsync(
            originalPrompt,
            snapshot,
            executeAttemptAsync,
            evaluateMessage,
            _ => canRetryInSameContext(),
            onRetryableTerminalFailure,
            cancellationToken);
    }

    public static IAsyncEnumerable<ProviderErrorAutoRetryEvent<TMessage>> ExecuteWithEventsAsync<TMessage>(
        string originalPrompt,
        CalsaBex.Models.ProviderErrorAutoRetryExecutionSnapshot snapshot,
        Func<string, IAsyncEnumerable<TMessage>> executeAttemptAsync,
        Func<TMessage, ProviderErrorAutoRetryMessageEvaluation> evaluateMessage,
        Func<bool, bool> canRetry,
        CancellationToken cancellationToken,
        string? languagePreference = null,
        Func<ProviderErrorAutoRetryEvent<TMessage>, CancellationToken, Task>? onRetryingAsync = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(originalPrompt);
        ArgumentNullException.ThrowIfNull(snapshot);
        ArgumentNullException.ThrowIfNull(executeAttemptAsync);
        ArgumentNullException.ThrowIfNull(evaluateMessage);
        ArgumentNullException.ThrowIfNull(canRetry);

        return ExecuteCoreWithEventsAsync(
            originalPrompt,
            snapshot,
            executeAttemptAsync,
            evaluateMessage,
            canRetry,
            onRetryingAsync,
            cancellationToken);
    }

    internal static string GetContinuationPrompt(string? languagePreference)
    {
        return CalsaBex.Models.ProviderErrorAutoRetryExecutionSnapshot.ResolveContinuationPrompt(languagePreference);
    }

    /// <summary>
    /// Drops Retrying, Recovered and Exhausted events. The core yields a retryable failure as a
    /// Message event only when it stops retrying, so onRetryableTerminalFailure fires at most once,
    /// for the final failure.
    /// </summary>
    private static async IAsyncEnumerable<TMessage> ExecuteLegacyCoreAsync<TMessage>(
        string originalPrompt,
        CalsaBex.Models.ProviderErrorAutoRetryExecutionSnapshot snapshot,
        Func<string, IAsyncEnumerable<TMessage>> executeAttemptAsync,
        Func<TMessage, ProviderErrorAutoRetryMessageEvaluation> evaluateMessage,
        Func<bool, bool> canRetry,
        Action<TMessage>? onRetryableTerminalFailure,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        await foreach (var retryEvent in ExecuteCoreWithEventsAsync(
            originalPrompt,
            snapshot,
            executeAttemptAsync,
            evaluateMessage,
            canRetry,
            onRetryingAsync: null,
            cancellationToken))
        {
            if (retryEvent.Kind != ProviderErrorAutoRetryEventKind.Message)
            {
                continue;
            }

            var message = retryEvent.Message;
            // Skips a null message that an attempt stream may yield when TMessage is a reference
            // type.
            if (message is null)
            {
                continue;
            }

            if (retryEvent.Evaluation.IsRetryableTerminalFailure)
            {
                onRetryableTerminalFailure?.Invoke(message);
            }

            yield return message;
        }
    }

    private static async IAsyncEnumerable<ProviderErrorAutoRetryEvent<TMessage>> ExecuteCoreWithEventsAsync<TMessage>(
        string originalPrompt,
        CalsaBex.Models.ProviderErrorAutoRetryExecutionSnapshot snapshot,
        Func<string, IAsyncEnumerable<TMessage>> executeAttemptAsync,
        Func<TMessage, ProviderErrorAutoRetryMessageEvaluation> evaluateMessage,
        Func<bool, bool> canRetry,
        Func<ProviderErrorAutoRetryEvent<TMessage>, CancellationToken, Task>? onRetryingAsync,
        [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        // Set once and never reset, so after the original prompt is accepted every later run sends
        // the continuation prompt.
        var usedContinuationPrompt = false;
        // attempt counts retries scheduled so far and is compared with MaxRetries;
        // executedAttempts grows in step with it, after the delay, and only picks the prompt.
        var attempt = 0;
        var executedAttempts = 0;

        while (true)
        {
            // Example: if the first run yields a message marking acceptance and then fails
            // retryably, the second run sends snapshot.ContinuationPrompt; if it fails before any
            // acceptance, the original prompt is sent again.
            var prompt = executedAttempts == 0
                ? originalPrompt
                : usedContinuationPrompt
                    ? snapshot.ContinuationPrompt
                    : originalPrompt;

            TMessage? retryableTerminalMessage = default;
            ProviderErrorAutoRetryMessageEvaluation retryableTerminalEvaluation = default;
            var foundRetryableTerminal = false;
            var recoveredEventYielded = false;

            // WithCancellation passes the token to the attempt's enumerator, so cancelling stops a
            // running attempt as well as the delay.
            await foreach (var message in executeAttemptAsync(prompt).WithCancellation(cancellationToken))
            {
                var evaluation = evaluateMessage(message);
                if (evaluation.MarksOriginalPromptAccepted)
                {
                    usedContinuationPrompt = true;
                }

                // The failure message is held back rather than yielded, and the break disposes the
                // attempt's enumerator; it reaches the consumer only inside a Retrying or
                // Exhausted event, or as a Message once retrying stops.
                if (evaluation.IsRetryableTerminalFailure)
                {
                    retryableTerminalMessage = message;
                    retryableTerminalEvaluation = evaluation;
                    foundRetryableTerminal = true;
                    break;
                }

                // Recovered is reported once per attempt, just before the first non-failure
                // message after a retry. attempt is not reset, so a later failure in the same run
                // goes on counting toward MaxRetries.
                if (attempt > 0 && !recoveredEventYielded)
                {
                    recoveredEventYielded = true;
                    yield return ProviderErrorAutoRetryEvent<TMessage>.Recovered(
                        snapshot.CliKey,
                        attempt,
                        snapshot.MaxRetries,
                        evaluation);
                }

                yield return ProviderErrorAutoRetryEvent<TMessage>.CreateMessage(message, evaluation);

                // A terminal message that is not a retryable failure ends the whole run with no
                // retry.
                if (evaluation.IsTerminalMessage)
                {
                    yield break;
                }
            }

            // The attempt stream ended without a retryable failure, including the case where it
            // ended with no terminal message at all.
            if (!foundRetryableTerminal)
            {
                yield break;
            }

            // Example with MaxRetries 2: failures at attempt 0 and 1 are retried, and the third
            // failure, seen with attempt 2, stops here. MaxRetries 0 never retries.
            if (!snapshot.Enabled ||
                attempt >= snapshot.MaxRetries ||
                !canRetry(usedContinuationPrompt))
            {
                // Exhausted is reported only when at least one retry happened; a failure that
                // could not be retried even once is passed on as a plain message.
                if (attempt > 0)
                {
                    yield return ProviderErrorAutoRetryEvent<TMessage>.Exhausted(
                        snapshot.CliKey,
                        retryableTerminalMessage!,
                        retryableTerminalEvaluation,
                        attempt,
                        snapshot.MaxRetries);
                }

                yield return ProviderErrorAutoRetryEvent<TMessage>.CreateMessage(
                    retryableTerminalMessage!,
                    retryableTerminalEvaluation);

                yield break;
            }

            // The retry number passed is one-based: the first retry asks for the delay of attempt
            // 1.
            var delay = snapshot.GetDelayForRetryAttempt(attempt + 1);
            attempt++;

            var retryingEvent = ProviderErrorAutoRetryEvent<TMessage>.Retrying(
                snapshot.CliKey,
                retryableTerminalMessage!,
                retryableTerminalEvaluation,
                attempt,
                snapshot.MaxRetries,
                delay);

            // Being an iterator, the loop runs the callback and the delay only after the consumer
            // asks for the next item, so the consumer sees Retrying before the wait starts.
            yield return retryingEvent;

            if (onRetryingAsync != null)
            {
                // Awaited before the delay, so a slow callback adds to the wait between runs.
                await onRetryingAsync(retryingEvent, cancellationToken).ConfigureAwait(false);
            }

            // With the default Task.Delay, cancellation throws an OperationCanceledException out
            // of the enumeration instead of ending it quietly.
            await DelayAsync(delay, cancellationToken).ConfigureAwait(false);

            executedAttempts++;
        }
    }

    private static Task DelayAsync(TimeSpan delay, CancellationToken cancellationToken)
    {
        return DelayOverride.Value is { } delayAsync
            ? delayAsync(delay, cancellationToken)
            : Task.Delay(delay, cancellationToken);
    }

    /// <summary>
    /// The loop reads only the three flags; RetryReason and RetryDiagnostic travel unchanged inside
    /// the events. The default value has every flag false.
    /// </summary>
    internal readonly record struct ProviderErrorAutoRetryMessageEvaluation(
        bool IsTerminalMessage,
        bool IsRetryableTerminalFailure,
        bool MarksOriginalPromptAccepted,
        string? RetryReason = null,
        string? RetryDiagnostic = null);

    internal enum ProviderErrorAutoRetryEventKind
    {
        Message,
        Retrying,
        Recovered,
        Exhausted
    }

    /// <summary>
    /// Only Retrying and Exhausted carry both a message and attempt numbers; Message events have
    /// Attempt and MaxAttempts 0 and no CliKey, and Recovered has no message. MaxAttempts holds
    /// snapshot.MaxRetries.
    /// </summary>
    internal readonly record struct ProviderErrorAutoRetryEvent<TMessage>(
        ProviderErrorAutoRetryEventKind Kind,
        string? CliKey,
        TMessage? Message,
        ProviderErrorAutoRetryMessageEvaluation Evaluation,
        int Attempt,
        int MaxAttempts,
        TimeSpan? Delay)
    {
        public static ProviderErrorAutoRetryEvent<TMessage> CreateMessage(
            TMessage message,
            ProviderErrorAutoRetryMessageEvaluation evaluation)
        {
            return new ProviderErrorAutoRetryEvent<TMessage>(
                ProviderErrorAutoRetryEventKind.Message,
                CliKey: null,
                Message: message,
                Evaluation: evaluation,
                Attempt: 0,
                MaxAttempts: 0,
                Delay: null);
        }

        public static ProviderErrorAutoRetryEvent<TMessage> Retrying(
            string? cliKey,
            TMessage message,
            ProviderErrorAutoRetryMessageEvaluation evaluation,
            int attempt,
            int maxAttempts,
            TimeSpan delay)
        {
            return new ProviderErrorAutoRetryEvent<TMessage>(
                ProviderErrorAutoRetryEventKind.Retrying,
                cliKey,
                message,
                evaluation,
                attempt,
                maxAttempts,
                delay);
        }

        public static ProviderErrorAutoRetryEvent<TMessage> Recovered(
            string? cliKey,
            int attempt,
            int maxAttempts,
            ProviderErrorAutoRetryMessageEvaluation evaluation)
        {
            // Evaluation here is that of the first non-failure message after the retry; that
            // message follows in its own Message event.
            return new ProviderErrorAutoRetryEvent<TMessage>(
                ProviderErrorAutoRetryEventKind.Recovered,
                cliKey,
                Message: default,
                Evaluation: evaluation,
                Attempt: attempt,
                MaxAttempts: maxAttempts,
                Delay: null);
        }

        public static ProviderErrorAutoRetryEvent<TMessage> Exhausted(
            string? cliKey,
            TMessage message,
            ProviderErrorAutoRetryMessageEvaluation evaluation,
            int attempt,
            int maxAttempts)
        {
            return new ProviderErrorAutoRetryEvent<TMessage>(
                ProviderErrorAutoRetryEventKind.Exhausted,
                cliKey,
                message,
                evaluation,
                attempt,
                maxAttempts,
                Delay: null);
        }
    }

    /// <summary>
    /// Restores the override captured when it was pushed. Disposing twice writes the same value
    /// again, and disposing on a different async flow changes only that flow's value.
    /// </summary>
    private sealed class DelayOverrideScope : IDisposable
    {
        private readonly Func<TimeSpan, CancellationToken, Task>? previous;

        public DelayOverrideScope(Func<TimeSpan, CancellationToken, Task>? previous)
        {
            this.previous = previous;
        }

        public void Dispose()
        {
            DelayOverride.Value = previous;
        }
    }
}
