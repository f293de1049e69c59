/*
 * Merges streamed text and thinking deltas from an executor into larger responses, with separate
 * buffers for each source. Top-level events go into this instance. Events that carry a parent tool
 * use id go to a child aggregator, created once per trimmed id, so subagent output is buffered
 * apart from the parent's. Push returns ready responses: buffers flush on a segment change, a
 * source-tracking flag change, a size threshold or a line break, and before any other response
 * type is passed through. Push and the flush methods are lazy iterators, so nothing is buffered or
 * cleared until the caller enumerates them.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using Orleans;
using OrleansConcurrency = Orleans.Concurrency;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

internal sealed class ExecutorStreamingResponseAggregator
{
    /// <summary>
    /// Size limit in characters for buffered content. The constructor clamps it to at least 1.
    /// </summary>
    private readonly int _flushThresholdCharacters;
    /// <summary>
    /// Child aggregators keyed by the trimmed parent tool use id, compared ordinally. Each child
    /// buffers only its own subagent's deltas.
    /// </summary>
    private readonly Dictionary<string, ExecutorStreamingResponseAggregator> _subagentAggregators =
        new(StringComparer.Ordinal);
    private readonly StringBuilder _textBuffer = new();
    private readonly StringBuilder _thinkingBuffer = new();
    /// <summary>
    /// Last delta merged into the text buffer. Its metadata is copied onto the aggregated response,
    /// and null means nothing has been buffered since the last flush.
    /// </summary>
    private ExecutorResponse? _lastTextResponse;
    private ExecutorResponse? _lastThinkingResponse;
    /// <summary>
    /// Taken from the first delta of the current text buffer only. Later deltas in the same buffer
    /// do not change it.
    /// </summary>
    private bool _bufferStartsResponseSegment;
    private bool _thinkingBufferStartsResponseSegment;
    /// <summary>
    /// True when thinking was already buffered when text started, so a combined flush emits
    /// thinking before text to keep arrival order.
    /// </summary>
    private bool _thinkingBeforeText;

    public ExecutorStreamingResponseAggregator(int flushThresholdCharacters)
    {
        // A threshold of 0 or less becomes 1, so in non-coalescing mode every non-empty text delta
        // is flushed at once.
        _flushThresholdCharacters = Math.Max(1, flushThresholdCharacters);
    }

    /// <summary>
    /// Set only by text buffered in this instance; text routed to a child sets the child's flag
    /// instead. Only ResetTurnState clears it.
    /// </summary>
    public bool SawTextDeltaInCurrentTurn { get; private set; }

    /// <summary>
    /// With coalesceInterleaved true, text and thinking accumulate side by side and flush together.
    /// With it false, a delta of one kind first emits whatever of the other kind is pending.
    /// </summary>
    public IEnumerable<ExecutorResponse> Push(
        ExecutorResponse response,
        bool coalesceInterleaved = false)
    {
        // A top-level completion or error first drains every child, so subagent output comes out
        // before it. This instance's own buffers are drained later in PushForSource.
        if (string.IsNullOrWhiteSpace(response.ParentToolUseId) &&
            response.Type is ExecutorResponseType.Completion or ExecutorResponseType.Error)
        {
            foreach (var subagentAggregator in _subagentAggregators.Values)
            {
                foreach (var flushedResponse in subagentAggregator.FlushOwnPending())
                {
                    yield return flushedResponse;
                }
            }
        }
        else if (response.Type == ExecutorResponseType.ToolCall &&
                 response.LifecycleStatus is ExecutorToolLifecycleStatus.Completed or ExecutorToolLifecycleStatus.Failed &&
                 !string.IsNullOrWhiteSpace(response.ToolCallId) &&
                 _subagentAggregators.TryGetValue(response.ToolCallId, out var toolSubagentAggregator))
        {
            // A completed or failed tool call whose id matches a child drains that child's
            // buffers. The child itself stays in the dictionary until ResetTurnState.
            foreach (var flushedResponse in toolSubagentAggregator.FlushOwnPending())
            {
                yield return flushedResponse;
            }
        }

        var targetAggregator = this;
        if (!string.IsNullOrWhiteSpace(response.ParentToolUseId))
        {
            // Trimmed so ids that differ only by surrounding whitespace share one child.
            var parentToolUseId = response.ParentToolUseId.Trim();
            if (!_subagentAggregators.TryGetValue(parentToolUseId, out var subagentAggregator))
            {
                // Children inherit the parent's threshold.
                subagentAggregator = new ExecutorStreamingResponseAggregator(_flushThresholdCharacters);
                _subagentAggregators.Add(parentToolUseId, subagentAggregator);
            }

            targetAggregator = subagentAggregator;
        }

        // The response goes to the chosen aggregator whatever its type, so a tool call with a
        // parent id is passed through by the child after the child flushes.
        foreach (var flushedResponse in targetAggregator.PushForSource(response, coalesceInterleaved))
        {
            yield return flushedResponse;
        }
    }

    private IEnumerable<ExecutorResponse> PushForSource(
        ExecutorResponse response,
        bool coalesceInterleaved)
    {
        // If the CopilotSourceTracked flag differs from that of either buffer's last delta, both
        // buffers are flushed first, so content with different flags is never merged into one
        // response.
        if (response.Type is ExecutorResponseType.Text or ExecutorResponseType.Thinking &&
            ((_lastTextResponse is not null && _lastTextResponse.CopilotSourceTracked != response.CopilotSourceTracked) ||
             (_lastThinkingResponse is not null && _lastThinkingResponse.CopilotSourceTracked != response.CopilotSourceTracked)))
        {
            foreach (var flushedResponse in FlushOwnPending())
            {
                yield return flushedResponse;
            }
        }

        // Text or thinking with empty content skips both branches and reaches the pass-through
        // path below. That path flushes the buffers and emits the response unchanged.
        if (response.Type == ExecutorResponseType.Thinking && !string.IsNullOrEmpty(response.Content))
        {
            if (ShouldFlushBeforeThinkingResponse(response))
            {
                // On a segment change, coalescing mode flushes both buffers, while the other mode
                // flushes only thinking, because its text was already emitted just below.
                var flushThinkingResponses = coalesceInterleaved
                    ? FlushOwnPending()
                    : FlushOwnPendingThinking();
                foreach (var flushedResponse in flushThinkingResponses)
                {
                    yield return flushedResponse;
                }
            }

            // When every call uses this mode, this step and its mirror for text leave at most one
            // kind buffered at a time.
            if (!coalesceInterleaved)
            {
                foreach (var flushedResponse in FlushOwnPendingText())
                {
                    yield return flushedResponse;
                }
            }

            // Text already waiting when a new thinking buffer starts means text came first.
            if (_thinkingBuffer.Length == 0 && _textBuffer.Length > 0)
            {
                _thinkingBeforeText = false;
            }

            _thinkingBufferStartsResponseSegment = _thinkingBuffer.Length == 0
                ? response.StartsResponseSegment
                : _thinkingBufferStartsResponseSegment;
            _thinkingBuffer.Append(response.Content);
            _lastThinkingResponse = response;

            // The threshold counts both buffers together. For example, with a threshold of 100, 60
            // buffered text characters plus 45 thinking characters make 105 and flush both. Line
            // breaks in thinking do not trigger a flush.
            if (coalesceInterleaved &&
                _textBuffer.Length + _thinkingBuffer.Length >= _flushThresholdCharacters)
            {
                foreach (var flushedResponse in FlushOwnPending())
                {
                    yield return flushedResponse;
                }
            }

            // Non-empty thinking is always buffered here and never passed through.
            yield break;
        }

        if (response.Type == ExecutorResponseType.Text && !string.IsNullOrEmpty(response.Content))
        {
            // Pending thinking is emitted before text is buffered, so text is never merged across
            // a thinking block.
            if (!coalesceInterleaved)
            {
                foreach (var flushedResponse in FlushOwnPendingThinking())
                {
                    yield return flushedResponse;
                }
            }

            if (ShouldFlushBeforeTextResponse(response))
            {
                var flushTextResponses = coalesceInterleaved
                    ? FlushOwnPending()
                    : FlushOwnPendingText();
                foreach (var flushedResponse in flushTextResponses)
                {
                    yield return flushedResponse;
                }
            }

            SawTextDeltaInCurrentTurn = true;
            // Thinking waiting when a new text buffer starts means thinking came first, which sets
            // the order used by FlushOwnPending.
            if (_textBuffer.Length == 0 && _thinkingBuffer.Length > 0)
            {
                _thinkingBeforeText = true;
            }

            _bufferStartsResponseSegment = _textBuffer.Length == 0
                ? response.StartsResponseSegment
                : _bufferStartsResponseSegment;
            _textBuffer.Append(response.Content);
            _lastTextResponse = response;

            if (coalesceInterleaved)
            {
                // A delta that contains a line break flushes at once. For example, the deltas
                // "Hel" and "lo\nWo" produce one text response "Hello\nWo" even when it is below
                // the threshold.
                if (_textBuffer.Length + _thinkingBuffer.Length >= _flushThresholdCharacters ||
                    response.Content.Contains('\n') ||
                    response.Content.Contains('\r'))
                {
                    foreach (var flushedResponse in FlushOwnPending())
                    {
                        yield return flushedResponse;
                    }
                }

                yield break;
            }

            // Only the text buffer counts here. For example, with a threshold of 80, deltas of 50
            // and then 40 characters flush one 90-character response after the second delta.
            if (ShouldFlushOnTextDelta(response.Content))
            {
                // The buffer is non-empty and the last text response is set at this point, so the
                // guard in FlushOwnPendingText is not needed.
                yield return CreateAggregatedTextResponse();
            }

            yield break;
        }

        // Captured before flushing, because flushing clears the buffer.
        var bufferedTextBeforeFlush = _textBuffer.Length > 0 && _lastTextResponse is not null
            ? _textBuffer.ToString()
            : null;

        // Every other response type, and empty text or thinking, first flushes what is pending, so
        // output keeps arrival order.
        foreach (var flushedResponse in FlushOwnPending())
        {
            yield return flushedResponse;
        }

        // An error whose content exactly matches the text just flushed, and that has its own error
        // message, gets its content cleared so the same text is not emitted twice. This changes
        // the caller's response object.
        if (response.Type == ExecutorResponseType.Error &&
            !string.IsNullOrWhiteSpace(bufferedTextBeforeFlush) &&
            string.Equals(response.Content, bufferedTextBeforeFlush, StringComparison.Ordinal) &&
            !string.IsNullOrWhiteSpace(response.ErrorMessage))
        {
            response.Content = null;
        }

        yield return response;
    }

    /// <summary>
    /// Flushes this instance's text, then each child's text, while leaving all thinking buffers in
    /// place.
    /// </summary>
    public IEnumerable<ExecutorResponse> FlushPendingText()
    {
        foreach (var response in FlushOwnPendingText())
        {
            yield return response;
        }

        foreach (var subagentAggregator in _subagentAggregators.Values)
        {
            foreach (var response in subagentAggregator.FlushOwnPendingText())
            {
                yield return response;
            }
        }
    }

    /// <summary>
    /// Mirror of FlushPendingText for thinking buffers only.
    /// </summary>
    public IEnumerable<ExecutorResponse> FlushPendingThinking()
    {
        foreach (var response in FlushOwnPendingThinking())
        {
            yield return response;
        }

        foreach (var subagentAggregator in _subagentAggregators.Values)
        {
            foreach (var response in subagentAggregator.FlushOwnPendingThinking())
            {
                yield return response;
            }
        }
    }

    /// <summary>
    /// Flushes everything: this instance first, then each child, each in the order its own flag
    /// selects.
    /// </summary>
    public IEnumerable<ExecutorResponse> FlushPending()
    {
        foreach (var response in FlushOwnPending())
        {
            yield return response;
        }

        foreach (var subagentAggregator in _subagentAggregators.Values)
        {
            foreach (var response in subagentAggregator.FlushOwnPending())
            {
                yield return response;
            }
        }
    }

    private IEnumerable<ExecutorResponse> FlushOwnPending()
    {
        // Both iterators are built here but run only when the result is enumerated. Each checks
        // its own buffer at that point.
        var firstFlush = _thinkingBeforeText ? FlushOwnPendingThinking() : FlushOwnPendingText();
        var secondFlush = _thinkingBeforeText ? FlushOwnPendingText() : FlushOwnPendingThinking();
        return firstFlush.Concat(secondFlush);
    }

    private IEnumerable<ExecutorResponse> FlushOwnPendingText()
    {
        // Yields nothing when the buffer is empty, so callers can flush without checking first.
        if (_textBuffer.Length == 0 || _lastTextResponse is null)
        {
            yield break;
        }

        yield return CreateAggregatedTextResponse();
    }

    private IEnumerable<ExecutorResponse> FlushOwnPendingThinking()
    {
        if (_thinkingBuffer.Length == 0 || _lastThinkingResponse is null)
        {
            yield break;
        }

        yield return CreateAggregatedThinkingResponse();
    }

    /// <summary>
    /// Children are removed along with anything still buffered in them. This instance's own buffers
    /// are not touched.
    /// </summary>
    public void ResetTurnState()
    {
        SawTextDeltaInCurrentTurn = false;
        _subagentAggregators.Clear();
    }

    /// <summary>
    /// Compares the buffer length after the delta has been appended.
    /// </summary>
    private bool ShouldFlushOnTextDelta(string delta)
    {
        return _textBuffer.Length >= _flushThresholdCharacters ||
               delta.Contains('\n') ||
               delta.Contains('\r');
    }

    /// <summary>
    /// Copies the metadata of the last merged delta and uses the current UTC time only when none
    /// exists. It then clears the buffer and its state so the next delta starts a new aggregate.
    /// </summary>
    private ExecutorResponse CreateAggregatedTextResponse()
    {
        var response = new ExecutorResponse
        {
            Type = ExecutorResponseType.Text,
            Content = _textBuffer.ToString(),
            EventTimestampUtc = _lastTextResponse?.EventTimestampUtc ?? DateTime.UtcNow,
            ProviderSessionId = _lastTextResponse?.ProviderSessionId,
            RequestedProviderSessionId = _lastTextResponse?.RequestedProviderSessionId,
            SessionBindingKey = _lastTextResponse?.SessionBindingKey,
            RuntimeFingerprint = _lastTextResponse?.RuntimeFingerprint,
            PoolFingerprint = _lastTextResponse?.PoolFingerprint,
            ResumeMode = _lastTextResponse?.ResumeMode,
            ResponseSegmentId = _lastTextResponse?.ResponseSegmentId,
            StartsResponseSegment = _bufferStartsResponseSegment,
            ParentToolUseId = _lastTextResponse?.ParentToolUseId,
            CopilotSourceTracked = _lastTextResponse?.CopilotSourceTracked ?? false,
            ReasoningId = _lastTextResponse?.ReasoningId,
            TotalResponseSizeBytes = _lastTextResponse?.TotalResponseSizeBytes
        };

        _textBuffer.Clear();
        _lastTextResponse = null;
        _bufferStartsResponseSegment = false;
        return response;
    }

    /// <summary>
    /// Mirror of CreateAggregatedTextResponse for thinking, using the thinking buffer and its own
    /// segment-start flag.
    /// </summary>
    private ExecutorResponse CreateAggregatedThinkingResponse()
    {
        var response = new ExecutorResponse
        {
            Type = ExecutorResponseType.Thinking,
            Content = _thinkingBuffer.ToString(),
            EventTimestampUtc = _lastThinkingResponse?.EventTimestampUtc ?? DateTime.UtcNow,
            ProviderSessionId = _lastThinkingResponse?.ProviderSessionId,
            RequestedProviderSessionId = _lastThinkingResponse?.RequestedProviderSessionId,
            SessionBindingKey = _lastThinkingResponse?.SessionBindingKey,
            RuntimeFingerprint = _lastThinkingResponse?.RuntimeFingerprint,
            PoolFingerprint = _lastThinkingResponse?.PoolFingerprint,
            ResumeMode = _lastThinkingResponse?.ResumeMode,
            ResponseSegmentId = _lastThinkingResponse?.ResponseSegmentId,
            StartsResponseSegment = _thinkingBufferStartsResponseSegment,
            ParentToolUseId = _lastThinkingResponse?.ParentToolUseId,
            CopilotSourceTracked = _lastThinkingResponse?.CopilotSourceTracked ?? false,
            ReasoningId = _lastThinkingResponse?.ReasoningId,
            TotalResponseSizeBytes = _lastThinkingResponse?.TotalResponseSizeBytes
        };

        _thinkingBuffer.Clear();
        _lastThinkingResponse = null;
        _thinkingBufferStartsResponseSegment = false;
        return response;
    }

    /// <summary>
    /// Returns true when the incoming thinking belongs to a different response segment than the
    /// buffered thinking.
    /// </summary>
    private bool ShouldFlushBeforeThinkingResponse(ExecutorResponse response)
    {
        if (_thinkingBuffer.Length == 0 || _lastThinkingResponse is null)
        {
            return false;
        }

        // An explicit segment start that carries an id splits only if the id differs from the
        // buffered one.
        if (response.StartsResponseSegment &&
            !string.IsNullOrWhiteSpace(response.ResponseSegmentId))
        {
            return !string.Equals(
                response.ResponseSegmentId,
                _lastThinkingResponse.ResponseSegmentId,
                StringComparison.Ordinal);
        }

        var hasExistingSegmentId = !string.IsNullOrWhiteSpace(_lastThinkingResponse.ResponseSegmentId);
        var hasIncomingSegmentId = !string.IsNullOrWhiteSpace(response.ResponseSegmentId);
        // Otherwise the buffer splits when either side has an id and the ids differ. For example,
        // buffered "a" against incoming null splits, while both null merges. Unlike text, a bare
        // segment start without an id does not split thinking.
        return (hasExistingSegmentId || hasIncomingSegmentId) &&
               !string.Equals(
                   _lastThinkingResponse.ResponseSegmentId,
                   response.ResponseSegmentId,
                   StringComparison.Ordinal);
    }

    /// <summary>
    /// Same rules as ShouldFlushBeforeThinkingResponse, with one extra fallback when neither delta
    /// has a segment id.
    /// </summary>
    private bool ShouldFlushBeforeTextResponse(ExecutorResponse response)
    {
        if (_textBuffer.Length == 0 || _lastTextResponse is null)
        {
            return false;
        }

        if (response.StartsResponseSegment &&
            !string.IsNullOrWhiteSpace(response.ResponseSegmentId))
        {
            return !string.Equals(
                response.ResponseSegmentId,
                _lastTextResponse.ResponseSegmentId,
                StringComparison.Ordinal);
        }

        var hasExistingSegmentId = !string.IsNullOrWhiteSpace(_lastTextResponse.ResponseSegmentId);
        var hasIncomingSegmentId = !string.IsNullOrWhiteSpace(response.ResponseSegmentId);
        if (hasExistingSegmentId || hasIncomingSegmentId)
        {
            return !string.Equals(
                _lastTextResponse.ResponseSegmentId,
                response.ResponseSegmentId,
                StringComparison.Ordinal);
        }

        // With no id on either side, an incoming delta marked as a segment start still begins a
        // new text response.
        return response.StartsResponseSegment;
    }
}
