/*
 * Links AI handlers that wait for a user's answers with answers delivered later, keyed by question
 * id. Handlers call HandleAsync, which waits on a completion source for that id. MarkAsked must be
 * called for an id before TryAnswer will deliver to it. Each id resolves at most once, either
 * answered or expired. When a handler's wait is cancelled while the run token is not, an expired
 * state change is queued for DrainStateChanges. Dispose cancels every outstanding wait.
 */
using System.Collections.Concurrent;
using TallaTia.Libs.Providers.ClaudeCode;
using CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.Orleans;

internal sealed class UserQuestionBroker : IDisposable
{
    private readonly CancellationToken _runToken;
    private readonly ConcurrentDictionary<string, QuestionEntry> _entries = new(StringComparer.Ordinal);
    private readonly ConcurrentQueue<ExecutorUserQuestion> _stateChanges = new();

    public UserQuestionBroker(CancellationToken runToken)
    {
        _runToken = runToken;
    }

    public async Task<ClaudeUserInputResponse> HandleAsync(
        ClaudeUserInputRequest request,
        CancellationToken handlerToken)
    {
        var answers = await WaitForAnswersAsync(request.ToolUseId, handlerToken).ConfigureAwait(false);
        return ExecutorUserQuestionMapper.ToLibs(answers);
    }

    public async Task<AIUserQuestionResponse> HandleAsync(
        AIUserQuestionRequest request,
        CancellationToken handlerToken)
    {
        var answers = await WaitForAnswersAsync(request.QuestionId, handlerToken).ConfigureAwait(false);
        return ExecutorUserQuestionMapper.ToAi(answers);
    }

    private async Task<IReadOnlyList<ExecutorUserQuestionAnswer>> WaitForAnswersAsync(
        string questionId,
        CancellationToken handlerToken)
    {
        // GetOrAdd lets the waiting handler and MarkAsked create the entry in either order.
        var entry = _entries.GetOrAdd(questionId, static _ => new QuestionEntry());

        try
        {
            return await entry.Source.Task.WaitAsync(handlerToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (handlerToken.IsCancellationRequested)
        {
            // An answer that arrived just as the handler was cancelled is still returned instead
            // of being lost.
            if (entry.Source.Task.IsCompletedSuccessfully)
            {
                return entry.Source.Task.Result;
            }

            // TryResolve blocks any later TryAnswer. Expiry is queued only when the run itself is
            // not cancelled, that is, when only this handler gave up.
            if (!_runToken.IsCancellationRequested && entry.TryResolve())
            {
                _stateChanges.Enqueue(ExecutorUserQuestionMapper.CreateExpired(questionId));
            }

            throw;
        }
    }

    public void MarkAsked(string questionId)
    {
        _entries.GetOrAdd(questionId, static _ => new QuestionEntry()).MarkAsked();
    }

    public UserQuestionDeliveryResult TryAnswer(string questionId, IReadOnlyList<ExecutorUserQuestionAnswer> answers)
    {
        // Returns NotPending when the id is unknown, was never marked asked, or was already
        // answered or expired.
        if (!_entries.TryGetValue(questionId, out var entry) || !entry.TryAnswer())
        {
            return UserQuestionDeliveryResult.NotPending;
        }

        // TryAnswer has already claimed resolution under the lock, so this can fail only if
        // Dispose cancelled the source first.
        entry.Source.TrySetResult(answers);
        return UserQuestionDeliveryResult.Delivered;
    }

    public IReadOnlyList<ExecutorUserQuestion> DrainStateChanges()
    {
        // When the queue is empty, an empty result is returned without building a list.
        if (_stateChanges.IsEmpty)
        {
            return [];
        }

        var drained = new List<ExecutorUserQuestion>();
        while (_stateChanges.TryDequeue(out var item))
        {
            drained.Add(item);
        }

        return drained;
    }

    public void Dispose()
    {
        foreach (var entry in _entries.Values)
        {
            entry.Source.TrySetCanceled();
        }
    }

    private sealed class QuestionEntry
    {
        private readonly object _gate = new();
        private bool _asked;
        private bool _resolved;

        /// <summary>
        /// RunContinuationsAsynchronously stops the waiting handler from resuming inline on the
        /// thread that calls TryAnswer or Dispose.
        /// </summary>
        public TaskCompletionSource<IReadOnlyList<ExecutorUserQuestionAnswer>> Source { get; } =
            new(TaskCreationOptions.RunContinuationsAsynchronously);

        public void MarkAsked()
        {
            lock (_gate)
            {
                _asked = true;
            }
        }

        public bool TryAnswer()
        {
            lock (_gate)
            {
                if (!_asked || _resolved)
                {
                    return false;
                }

                _resolved = true;
                return true;
            }
        }

        /// <summary>
        /// Unlike TryAnswer, this does not require the question to have been asked, so a question
        /// can expire before it was ever marked asked.
        /// </summary>
        public bool TryResolve()
        {
            lock (_gate)
            {
                if (_resolved)
                {
                    return false;
                }

                _resolved = true;
                return true;
            }
        }
    }
}
