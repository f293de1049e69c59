/*
 * Handles answers to questions a running executor asked the user, where each question lives in a
 * structured session message whose metadata holds a StoredUserQuestion in the state pending,
 * answered or cancelled. A single answer or a batch is checked against the stored question and
 * normalized. It is then delivered straight to the executor grain still blocked on it, or, when
 * that fails, sent as a new chat message that resumes generation. State changes re-read the
 * message, write the metadata in a unit of work and push the reloaded message to session clients.
 * The in-memory _answeringQuestions set claims a question id for the length of one answer call, so
 * concurrent calls in this activation don't both act on it; stopped runs and archived sessions
 * turn pending questions into cancelled ones.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Orleans;
using Orleans.Runtime;
using CalsaBex.SignalR;
using CalsaBex.Models;
using CalsaBex.DomainServices;

namespace CalsaBex.Orleans;

/// <summary>
/// Orleans Session Grain 实现
/// 作为会话级别的协调器，管理会话状态和执行器配置
/// </summary>
internal partial class SessionGrain : Grain, ISessionGrain, IResettableGrain, IExecutorStreamMapper
{
    /// <summary>
    /// Cancels the still-pending questions of one run. The ids are copied with ToList first, so the
    /// loop works on a fixed list while the awaits and untracking below run.
    /// </summary>
    private async Task MarkRunQuestionsCancelledAsync(string runId)
    {
        var questionIds = _userQuestionIndex
            .Where(pair => string.Equals(pair.Value.RunId, runId, StringComparison.Ordinal))
            .Select(pair => (QuestionId: pair.Key, MessageId: pair.Value.MessageId))
            .ToList();

        foreach (var (questionId, messageId) in questionIds)
        {
            // A question that an answer call has claimed is skipped here; that call makes its own
            // stop check and settles the outcome.
            if (_answeringQuestions.Contains(questionId)) continue;

            try
            {
                await TransitionUserQuestionAsync(messageId, stored =>
                {
                    // Only pending moves to cancelled. Returning false makes
                    // TransitionUserQuestionAsync skip saving and publishing, so answered or
                    // already cancelled questions keep their state.
                    if (!string.Equals(stored.State, "pending", StringComparison.Ordinal)) return false;
                    stored.State = "cancelled";
                    return true;
                });
                // Runs after the transition whether or not the question was actually changed.
                UntrackPendingUserQuestion(questionId);
            }
            catch (Exception exception)
            {
                // A failure for one question is logged, and the loop goes on with the remaining
                // questions of the run.
                _logger.LogWarning(exception,
                    "Failed to mark question {QuestionId} of run {RunId} as cancelled for session {SessionId}",
                    questionId, runId, _state.State.SessionId.Value);
            }
        }
    }

    /// <summary>
    /// Each call opens its own unit of work. The session id is read before the lambda, so the query
    /// uses the value current at call time.
    /// </summary>
    private Task<SessionMessage?> GetQuestionMessageAsync(Guid messageId)
    {
        var sessionId = _state.State.SessionId;
        return _serviceProvider.RunInUoWAsync<SessionGrainDbService, SessionMessage?>(
            async dbService => await dbService.GetStructuredMessageAsync(sessionId, messageId));
    }

    /// <summary>
    /// Read-modify-write step: apply mutates the freshly read question and returns whether to save
    /// it. Returns null when the message is gone, has no stored question, or apply declines;
    /// otherwise returns the saved question.
    /// </summary>
    private async Task<StoredUserQuestion?> TransitionUserQuestionAsync(Guid messageId,
        Func<StoredUserQuestion, bool> apply)
    {
        var message = await GetQuestionMessageAsync(messageId);
        var stored = message == null ? null : MessagePayloadMapper.ReadStoredUserQuestion(message);
        if (message == null || stored == null || !apply(stored)) return null;

        return await PersistAndPublishUserQuestionAsync(messageId, stored);
    }

    /// <summary>
    /// Writes the question under the "userQuestion" metadata key and then republishes it.
    /// </summary>
    private async Task<StoredUserQuestion> PersistAndPublishUserQuestionAsync(Guid messageId,
        StoredUserQuestion stored)
    {
        var sessionId = _state.State.SessionId;
        var updated = await _serviceProvider.RunInUoWAsync<SessionGrainDbService, bool>(
            async dbService => await dbService.UpdateStructuredMessageMetadataAsync(sessionId, messageId,
                new Dictionary<string, object?> { ["userQuestion"] = stored }));
        // A false update result is only logged. Publishing still happens and the in-memory
        // question is returned, so callers carry on as if it had been saved.
        if (!updated)
            _logger.LogWarning("Question message {MessageId} of session {SessionId} was not found when its state changed to {State}",
                messageId, _state.State.SessionId.Value, stored.State);

        // Publishing re-reads the message, so clients receive the stored form and not the
        // in-memory object.
        await PublishUserQuestionMessageAsync(messageId);
        return stored;
    }

    /// <summary>
    /// Sends the reloaded message to the session as a single-message streaming DTO. A missing
    /// message sends nothing.
    /// </summary>
    private async Task PublishUserQuestionMessageAsync(Guid messageId)
    {
        var message = await GetQuestionMessageAsync(messageId);
        if (message == null) return;

        var response = MessagePayloadMapper.ToMessageResponseDto(message);
        await _messageService.SendToSessionAsync(response.SessionId, MessageStreamingDto.CreateSingle(response));
    }

    /// <summary>
    /// The checks run in a fixed order: identity, terminal states, archived session, validation,
    /// stop request, direct delivery, and finally the resume fallback. Each step returns its own
    /// outcome.
    /// </summary>
    public async Task<SessionQuestionAnswerResult> AnswerQuestionAsync(Guid messageId,
        string questionId, List<ExecutorUserQuestionAnswer> answers)
    {
        // A blank id returns before anything is claimed, so _answeringQuestions gets no entry that
        // would need releasing.
        if (string.IsNullOrWhiteSpace(questionId)) return AnswerResult("not-found");

        // First-one-wins against a concurrent retry inside this activation.
        if (!_answeringQuestions.Add(questionId)) return AnswerResult("already-answered", "answered");

        // The finally block releases the claim on every exit, exceptions included.
        try
        {
            // Session state must be loaded before the session id comparison below.
            await EnsureStateInitializedAsync();

            var message = await GetQuestionMessageAsync(messageId);
            var stored = message == null ? null : MessagePayloadMapper.ReadStoredUserQuestion(message);
            // The message must belong to this grain's session and carry the same question id. A
            // mismatch is reported exactly like a missing message.
            if (message == null || stored == null || message.SessionId != _state.State.SessionId ||
                !string.Equals(stored.QuestionId, questionId, StringComparison.Ordinal))
                return AnswerResult("not-found");

            // Terminal states report their OWN outcome, never the original question's.
            if (string.Equals(stored.State, "answered", StringComparison.Ordinal))
            {
                // Republishing lets a client with a stale view catch up, even though nothing
                // changed.
                await PublishUserQuestionMessageAsync(messageId);
                return AnswerResult("already-answered", "answered");
            }
            if (string.Equals(stored.State, "cancelled", StringComparison.Ordinal))
            {
                await PublishUserQuestionMessageAsync(messageId);
                return AnswerResult("cancelled", "cancelled");
            }
            // An archived session cancels instead of answering. Because this comes before
            // validation, even an invalid answer gets "cancelled" here.
            if (await IsSessionArchivedAsync())
            {
                await CancelUserQuestionAsync(messageId);
                UntrackPendingUserQuestion(questionId);
                return AnswerResult("cancelled", "cancelled");
            }

            // A failed validation leaves the stored question untouched and reports its current
            // state.
            if (!TryNormalizeUserQuestionAnswers(stored, answers, out var normalized, out var invalidReason))
                return new SessionQuestionAnswerResult
                {
                    Outcome = "invalid",
                    State = stored.State,
                    Reason = invalidReason
                };

            // A stop wins over a simultaneous answer: never restart generation afterwards.
            if (_activeRun is { CancelRequested: true } run &&
                string.Equals(stored.RunId, run.RunId, StringComparison.Ordinal) &&
                string.Equals(stored.State, "pending", StringComparison.Ordinal))
            {
                // Validation has already passed, so an invalid answer during a stop still reports
                // "invalid" and not "cancelled".
                await TransitionUserQuestionAsync(messageId, question =>
                {
                    question.State = "cancelled";
                    return true;
                });
                UntrackPendingUserQuestion(questionId);
                return AnswerResult("cancelled", "cancelled");
            }

            // Direct delivery is tried first. Only a run still blocked on this exact question
            // accepts it.
            if (await TryDeliverUserQuestionToRunAsync(stored, normalized))
            {
                await MarkUserQuestionAnsweredAsync(messageId, stored, normalized);
                return AnswerResult("delivered", "answered");
            }

            // Fallback path: the answers go out as a chat message in the question's stored mode.
            // If sending throws, the marking below is skipped, the question stays pending and the
            // finally block still releases the claim.
            var runtimeComponent = await ResolveCurrentRuntimeComponentAsync();
            await runtimeComponent.SendChatMessageAsync(
                ComposeUserQuestionAnswerMessage(stored, ToFallbackMessageAnswers(normalized, message.Provider)),
                stored.Mode, null, true);

            await MarkUserQuestionAnsweredAsync(messageId, stored, normalized);
            return AnswerResult("resumed", "answered");
        }
        finally
        {
            // The claim is removed even when it was this call that added it and an exception
            // escaped.
            _answeringQuestions.Remove(questionId);
        }
    }

    /// <summary>
    /// Answers up to 32 questions in one call. The flow is: reject malformed batches, claim ids,
    /// classify each item, validate all open items, deliver them one by one, then resume once with
    /// the remaining ones.
    /// </summary>
    public async Task<SessionQuestionsAnswerResult> AnswerQuestionsAsync(
        List<SessionQuestionAnswerItem> items)
    {
        // An empty or null batch is rejected with no per-item results.
        if (items == null || items.Count == 0) return InvalidBatch("empty-batch");
        if (items.Count > 32) return InvalidBatch("too-many-items");

        // Guard against double-submitting one question inside a batch.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        // Blank ids are skipped here and become not-found later. Example: ids [a, b, a] return
        // duplicate-item with index 2, before any id is claimed.
        for (var i = 0; i < items.Count; i++)
            if (!string.IsNullOrWhiteSpace(items[i]?.QuestionId) && !seen.Add(items[i].QuestionId))
                return InvalidBatch("duplicate-item", i);

        // Slots are indexed by request position and stay null until filled. The OfType calls later
        // drop any slots still empty.
        var results = new SessionQuestionAnswerItemResult[items.Count];
        // Records only the positions whose ids this call claimed, so the finally block never
        // releases an id that another call holds.
        var taken = new List<int>(items.Count);
        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i];
            if (item == null || string.IsNullOrWhiteSpace(item.QuestionId))
            {
                results[i] = BatchItemResult(item, "not-found");
                continue;
            }

            // An id already claimed by a concurrent call is reported as already-answered without
            // waiting.
            if (!_answeringQuestions.Add(item.QuestionId))
            {
                results[i] = BatchItemResult(item, "already-answered", "answered");
                continue;
            }

            taken.Add(i);
        }

        try
        {
            await EnsureStateInitializedAsync();
            // The archive status is read once and used for every item.
            var archived = await IsSessionArchivedAsync();

            var open = new List<OpenQuestionAnswer>(taken.Count);
            foreach (var index in taken)
            {
                var item = items[index];
                var message = await GetQuestionMessageAsync(item.MessageId);
                var stored = message == null ? null : MessagePayloadMapper.ReadStoredUserQuestion(message);
                if (message == null || stored == null || message.SessionId != _state.State.SessionId ||
                    !string.Equals(stored.QuestionId, item.QuestionId, StringComparison.Ordinal))
                {
                    results[index] = BatchItemResult(item, "not-found");
                    continue;
                }

                if (string.Equals(stored.State, "answered", StringComparison.Ordinal))
                {
                    await PublishUserQuestionMessageAsync(item.MessageId);
                    results[index] = BatchItemResult(item, "already-answered", "answered");
                    continue;
                }

                if (string.Equals(stored.State, "cancelled", StringComparison.Ordinal))
                {
                    await PublishUserQuestionMessageAsync(item.MessageId);
                    results[index] = BatchItemResult(item, "cancelled", "cancelled");
                    continue;
                }

                if (archived)
                {
                    await CancelUserQuestionAsync(item.MessageId);
                    UntrackPendingUserQuestion(item.QuestionId);
                    results[index] = BatchItemResult(item, "cancelled", "cancelled");
                    continue;
                }

                // The stop check comes before validation here, so an item of a stopping run is
                // cancelled even if its answer would be invalid.
                if (IsRunStopping(stored))
                {
                    await CancelUserQuestionAsync(item.MessageId);
                    results[index] = BatchItemResult(item, "cancelled", "cancelled");
                    continue;
                }

                open.Add(new OpenQuestionAnswer(index, item, stored, message.Provider));
            }

            // Normalize + validate the whole batch BEFORE delivering anything, so it stays an
            // all-or-nothing payload rather than a partially-applied batch.
            foreach (var entry in open)
            {
                // The first invalid entry aborts the whole batch before anything is delivered.
                // Terminal and not-found items keep the results already set, and open items
                // checked before it still have null slots. Example: items [answered, open, invalid
                // open] return Items for the first and third only.
                if (!TryNormalizeUserQuestionAnswers(entry.Stored, entry.Item.Answers, out var normalized,
                        out var invalidReason))
                {
                    results[entry.Index] = new SessionQuestionAnswerItemResult
                    {
                        MessageId = entry.Item.MessageId,
                        QuestionId = entry.Item.QuestionId,
                        Outcome = "invalid",
                        State = entry.Stored.State,
                        Reason = invalidReason
                    };
                    return new SessionQuestionsAnswerResult
                    {
                        Status = "invalid",
                        Items = results.OfType<SessionQuestionAnswerItemResult>().ToList(),
                        InvalidItemIndex = entry.Index,
                        Reason = invalidReason
                    };
                }
                // The normalized answers are kept on the entry for the delivery loop.
                entry.Normalized = normalized;
            }

            var fallback = new List<OpenQuestionAnswer>();
            foreach (var entry in open)
            {
                // Each entry is delivered on its own; a delivered entry is marked answered right
                // away.
                if (await TryDeliverUserQuestionToRunAsync(entry.Stored, entry.Normalized))
                {
                    await MarkUserQuestionAnsweredAsync(entry.Item.MessageId, entry.Stored, entry.Normalized);
                    results[entry.Index] = BatchItemResult(entry.Item, "delivered", "answered");
                    continue;
                }

                // A stop that landed while delivery was in flight is terminal for the question too:
                // do not resume generation just to deliver a persisted answer.
                if (IsRunStopping(entry.Stored))
                {
                    // The cancel here persists and publishes the question; no answer is recorded.
                    await CancelUserQuestionAsync(entry.Item.MessageId);
                    results[entry.Index] = BatchItemResult(entry.Item, "cancelled", "cancelled");
                    continue;
                }

                fallback.Add(entry);
            }

            // When several answers must resume generation, send ONE combined continuation.
            if (fallback.Count > 0) await SendFallbackAnswersAsync(fallback, results);

            // The batch is "completed" only when every reported item is delivered, resumed or
            // already-answered. Any not-found, cancelled or failed item makes it "partial".
            var itemResults = results.OfType<SessionQuestionAnswerItemResult>().ToList();
            var completed = itemResults.All(result => result.Outcome is "delivered" or "resumed" or "already-answered");
            return new SessionQuestionsAnswerResult
            {
                Status = completed ? "completed" : "partial",
                Items = itemResults
            };
        }
        finally
        {
            // Releases exactly the ids this call claimed in the first loop.
            foreach (var index in taken)
                _answeringQuestions.Remove(items[index].QuestionId);
        }
    }

    /// <summary>Sends one continuation carrying every fallback answer; failure leaves all of them unanswered.</summary>
    private async Task SendFallbackAnswersAsync(List<OpenQuestionAnswer> fallback,
        SessionQuestionAnswerItemResult[] results)
    {
        // All fallback answers go into one chat message, using the mode of the first entry.
        try
        {
            var runtimeComponent = await ResolveCurrentRuntimeComponentAsync();
            await runtimeComponent.SendChatMessageAsync(
                ComposeUserQuestionAnswersMessage(fallback.Select(entry =>
                    (IReadOnlyList<ExecutorUserQuestionAnswer>)ToFallbackMessageAnswers(entry.Normalized, entry.Provider))),
                fallback[0].Stored.Mode, null, true);
        }
        catch (Exception exception)
        {
            // On failure every fallback item reports "failed" with its current state, and none is
            // marked answered.
            _logger.LogWarning(exception,
                "Failed to send the combined answer of {Count} questions of session {SessionId}; they stay unanswered",
                fallback.Count, _state.State.SessionId.Value);
            foreach (var entry in fallback)
                results[entry.Index] = BatchItemResult(entry.Item, "failed", entry.Stored.State);
            return;
        }

        // Marking happens only after the send succeeded. Each mark persists, publishes and
        // untracks its question.
        foreach (var entry in fallback)
        {
            await MarkUserQuestionAnsweredAsync(entry.Item.MessageId, entry.Stored, entry.Normalized);
            results[entry.Index] = BatchItemResult(entry.Item, "resumed", "answered");
        }
    }

    /// <summary>The attempt that was asking is stopping; do not resume generation with the answer.</summary>
    private bool IsRunStopping(StoredUserQuestion stored)
        => _activeRun is { CancelRequested: true } run &&
           string.Equals(stored.RunId, run.RunId, StringComparison.Ordinal) &&
           string.Equals(stored.State, "pending", StringComparison.Ordinal);

    /// <summary>
    /// True only when the stored session status equals Archived.
    /// </summary>
    private Task<bool> IsSessionArchivedAsync()
    {
        var sessionId = _state.State.SessionId;
        return _serviceProvider.RunInUoWAsync<SessionGrainDbService, bool>(
            async dbService => await dbService.FindSessionStatusAsync(sessionId) == SessionStatus.Archived);
    }

    /// <summary>
    /// Unconditional cancel. A null result from the transition, meaning the message is gone, is
    /// ignored.
    /// </summary>
    private async Task CancelUserQuestionAsync(Guid messageId)
    {
        await TransitionUserQuestionAsync(messageId, question =>
        {
            question.State = "cancelled";
            return true;
        });
    }

    /// <summary>
    /// An invalid batch result carries a reason and optional index, but no Items.
    /// </summary>
    private static SessionQuestionsAnswerResult InvalidBatch(string reason, int? itemIndex = null)
        => new()
        {
            Status = "invalid",
            InvalidItemIndex = itemIndex,
            Reason = reason
        };

    /// <summary>
    /// A null item still yields a result at its position, with Guid.Empty and an empty question id.
    /// </summary>
    private static SessionQuestionAnswerItemResult BatchItemResult(
        SessionQuestionAnswerItem? item, string outcome, string? questionState = null)
        => new()
        {
            MessageId = item?.MessageId ?? Guid.Empty,
            QuestionId = item?.QuestionId ?? string.Empty,
            Outcome = outcome,
            State = questionState
        };

    private static SessionQuestionAnswerResult AnswerResult(string outcome, string? questionState = null)
        => new()
        {
            Outcome = outcome,
            State = questionState
        };

    /// <summary>
    ///     Delivers only while the blocked run is still waiting on this exact question, inside the current attempt.
    ///     Otherwise nothing is delivered and the caller falls back to resuming with a new prompt.
    /// </summary>
    private async Task<bool> TryDeliverUserQuestionToRunAsync(StoredUserQuestion stored,
        List<ExecutorUserQuestionAnswer> answers)
    {
        // Copies _activeRun into a local so that every check and the grain call see the same run.
        var run = _activeRun;
        // Delivery needs all of these: a run not asked to cancel, a pending question, a matching
        // run id, a known executor type, and a provider that supports questions. Any miss returns
        // false and leads to the fallback.
        if (run is not { CancelRequested: false } ||
            !string.Equals(stored.State, "pending", StringComparison.Ordinal) ||
            !string.Equals(stored.RunId, run.RunId, StringComparison.Ordinal) ||
            this._state.State.CurrentExecutorType is not { } providerType ||
            !InteractiveUserInputPolicy.SupportsQuestions(providerType)) return false;

        try
        {
            var executorGrain =
                _executorGrainFactory.GetExecutorGrain(providerType, this._state.State.CessionId);
            // Any delivery result other than Delivered counts as not delivered.
            var delivery = await executorGrain.AnswerUserQuestionAsync(stored.QuestionId, answers);
            return delivery == UserQuestionDeliveryResult.Delivered;
        }
        catch (Exception exception)
        {
            // Exceptions are swallowed into false, so the caller falls back to resuming with a
            // message.
            _logger.LogWarning(exception,
                "Failed to deliver the answer of question {QuestionId} to the running executor of session {SessionId}; using the resumed-run fallback",
                stored.QuestionId, _state.State.SessionId.Value);
            return false;
        }
    }

    /// <summary>
    /// Records the answers on the question. For secret questions each value is replaced by
    /// SecretAnswerPlaceholder and the count is kept, so a secret answer with two values stores two
    /// placeholders. Delivery or sending has already used the real values before this point.
    /// </summary>
    private async Task MarkUserQuestionAnsweredAsync(Guid messageId, StoredUserQuestion stored,
        List<ExecutorUserQuestionAnswer> answers)
    {
        stored.State = "answered";
        stored.Answers = answers.Select(answer => new MessageUserQuestionAnswerDto
            {
                Question = answer.Question,
                Values = IsSecretQuestion(stored, answer.Question)
                    ? answer.Values.Select(_ => SecretAnswerPlaceholder).ToList()
                    : answer.Values.ToList()
            })
            .ToList();
        // The answer time is stored in UTC.
        stored.AnsweredAt = DateTime.UtcNow;
        await PersistAndPublishUserQuestionAsync(messageId, stored);
        // Untracking runs after the answer has been saved, and its result is passed to
        // ResumeWhenNoQuestionIsPendingAsync.
        await ResumeWhenNoQuestionIsPendingAsync(UntrackPendingUserQuestion(stored.QuestionId));
    }

    /// <summary>
    ///     For GitHub Copilot a rejected answer is sent as a plain text answer; other providers get the answers unchanged.
    /// </summary>
    private static List<ExecutorUserQuestionAnswer> ToFallbackMessageAnswers(
        IReadOnlyList<ExecutorUserQuestionAnswer> answers, string? provider)
    {
        // The message's provider is compared with the resolved name of GitHubCopilot using an
        // ordinal comparison.
        if (!string.Equals(provider, ResolveQuestionProvider(AIProviderType.GitHubCopilot.ToString()),
                StringComparison.Ordinal))
            return answers.ToList();

        // A rejected answer becomes the single value CopilotRejectedAnswerText and keeps its
        // Rejected flag; other answers pass through unchanged.
        return answers.Select(answer => answer.Rejected
                ? new ExecutorUserQuestionAnswer { Question = answer.Question, Values = [CopilotRejectedAnswerText], Rejected = true }
                : answer)
            .ToList();
    }

    /// <summary>
    /// Questions are matched by exact question text.
    /// </summary>
    private static bool IsSecretQuestion(StoredUserQuestion stored, string questionText)
        => stored.Questions.Any(item => item.IsSecret && string.Equals(item.Question, questionText, StringComparison.Ordinal));

    /// <summary>Validates a raw answer set against its stored question (pure; trims; enforces limits).</summary>
    internal static bool TryNormalizeUserQuestionAnswers(MessageUserQuestionDto stored,
        List<ExecutorUserQuestionAnswer>? answers, out List<ExecutorUserQuestionAnswer> normalized,
        out string? invalidReason)
    {
        // Both outputs are set up front, so every return leaves them defined. On failure
        // normalized may still hold entries for earlier questions; callers ignore it then.
        normalized = [];
        invalidReason = null;

        // The counts must match exactly: two questions with three answers give answer-count.
        // Together with the unknown and duplicate checks, this means each question has exactly one
        // answer, so the lookup below can't miss.
        if (answers == null || answers.Count != stored.Questions.Count)
        {
            invalidReason = "answer-count";
            return false;
        }

        var answerByQuestion = new Dictionary<string, ExecutorUserQuestionAnswer>(StringComparer.Ordinal);
        foreach (var answer in answers)
        {
            // A null answer is treated as empty question text and fails as unknown-question unless
            // a stored question has empty text.
            var key = answer?.Question ?? string.Empty;
            if (stored.Questions.All(question => !string.Equals(question.Question, key, StringComparison.Ordinal)))
            {
                invalidReason = "unknown-question";
                return false;
            }

            if (!answerByQuestion.TryAdd(key, answer!))
            {
                invalidReason = "duplicate-question";
                return false;
            }
        }

        foreach (var question in stored.Questions)
        {
            // Null Values lists become empty lists, and each value is trimmed, with null values
            // becoming empty strings.
            var values = (answerByQuestion[question.Question].Values ?? [])
                .Select(value => value?.Trim() ?? string.Empty).ToList();
            // Example: [" a ", "  "] trims to ["a", ""], which gives empty-answer.
            if (values.Count == 0 || values.Any(value => value.Length == 0))
            {
                invalidReason = "empty-answer";
                return false;
            }

            // A single-select question needs exactly one value. A multi-select question allows up
            // to MaxValuesPerQuestion values.
            if (values.Count > stored.Limits.MaxValuesPerQuestion ||
                (!question.MultiSelect && values.Count != 1))
            {
                invalidReason = "too-many-values";
                return false;
            }

            // Length is checked after trimming.
            if (values.Any(value => value.Length > stored.Limits.MaxAnswerLength))
            {
                invalidReason = "too-long";
                return false;
            }

            // The output follows the stored question order, not the request order, and keeps the
            // Rejected flag.
            normalized.Add(new ExecutorUserQuestionAnswer
                { Question = question.Question, Values = values, Rejected = answerByQuestion[question.Question].Rejected });
        }

        return true;
    }

    /// <summary>
    ///     Composes the injected answer continuation.
    /// </summary>
    internal static string ComposeUserQuestionAnswerMessage(MessageUserQuestionDto stored,
        IReadOnlyList<ExecutorUserQuestionAnswer> answers)
        => ComposeUserQuestionAnswersMessage([answers]);

    /// <summary>
    ///     Composes one continuation carrying the answers of several questions, so a batch resumes the
    ///     blocked run exactly once.
    /// </summary>
    internal static string ComposeUserQuestionAnswersMessage(IEnumerable<IReadOnlyList<ExecutorUserQuestionAnswer>> answerGroups)
    {
        // Starts with AnswerFallbackHeader and adds one line per answer across all groups.
        // Example: question "Color" with values red and blue adds "\nColor: red, blue".
        var builder = new System.Text.StringBuilder(AnswerFallbackHeader);
        foreach (var answer in answerGroups.SelectMany(group => group))
            builder.Append('\n').Append(answer.Question).Append(": ").Append(string.Join(", ", answer.Values));

        return builder.ToString();
    }

    /// <summary>
    ///     Enters the waiting-for-reply state while a question of the active, not cancelled run is still pending.
    /// </summary>
    internal async Task<bool> EnterWaitingForReplyAsync(SessionId sessionId)
    {
        // Entering is allowed from transient statuses. The last delegate requires at least one
        // pending question id and an active run that has not been asked to cancel.
        var transitioned = await TransitionWaitingForReplyAsync(
            sessionId,
            CalsaBex.Models.SessionRuntimeState.IsTransient,
            session => session.EnterWaitingForReply(),
            () => _pendingUserQuestionIds.Count > 0 && _activeRun is { CancelRequested: false });
        // The flag records that this grain moved the session into waiting-for-reply.
        if (transitioned) _waitingForReplyEntered = true;

        return transitioned;
    }

    /// <summary>
    ///     Leaves the waiting-for-reply state.
    /// </summary>
    internal async Task<bool> ResumeFromWaitingForReplyAsync(SessionId sessionId)
        => await ResumeFromWaitingForReplyAsync(sessionId, null);

    /// <summary>
    /// The public overload passes null for stillWanted. Leaving is allowed only from the
    /// WaitingForReply status.
    /// </summary>
    private async Task<bool> ResumeFromWaitingForReplyAsync(SessionId sessionId, Func<bool>? stillWanted)
    {
        var transitioned = await TransitionWaitingForReplyAsync(
            sessionId,
            status => status == SessionStatus.WaitingForReply,
            session => session.ResumeFromWaitingForReply(),
            stillWanted);
        // The flag is cleared only when the transition actually happened.
        if (transitioned) _waitingForReplyEntered = false;

        return transitioned;
    }
}
