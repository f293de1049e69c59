/*
 * Removes a replayed copy of an earlier transcript from the start of a streamed reply, so only new
 * text passes through. Deltas are buffered while they stay a prefix of the transcript; once the
 * buffer matches the whole transcript or diverges from it, filtering ends and later deltas pass
 * unchanged.
 */
using System.Diagnostics.CodeAnalysis;

namespace CalsaBex.Orleans;

internal sealed class CodebuddyAssistantReplayFilter
{
    private readonly string? _previousTranscript;
    private readonly System.Text.StringBuilder _candidateReplay = new();
    private bool _replayResolved;

    public CodebuddyAssistantReplayFilter(string? previousTranscript)
    {
        _previousTranscript = string.IsNullOrEmpty(previousTranscript)
            ? null
            : previousTranscript;
        // With no transcript there is nothing to strip, so filtering is off from the start.
        _replayResolved = _previousTranscript is null;
    }

    [return: NotNullIfNotNull(nameof(delta))]
    public string? Filter(string? delta)
    {
        ArgumentNullException.ThrowIfNull(delta);

        if (_replayResolved || delta.Length == 0)
        {
            return delta;
        }

        _candidateReplay.Append(delta);
        var candidate = _candidateReplay.ToString();
        if (_previousTranscript!.StartsWith(candidate, StringComparison.Ordinal))
        {
            // With transcript "abc" and deltas "ab" then "c", both return null and the filter then
            // resolves.
            if (candidate.Length == _previousTranscript.Length)
            {
                _candidateReplay.Clear();
                _replayResolved = true;
            }

            // Prefix chunks are held back until it is known whether they are a replay.
            return null;
        }

        var newSuffix = ExtractNewSuffix(candidate, _previousTranscript);
        _replayResolved = true;
        _candidateReplay.Clear();
        return newSuffix;
    }

    private static string ExtractNewSuffix(string candidate, string previousTranscript)
    {
        if (candidate.StartsWith(previousTranscript, StringComparison.Ordinal))
        {
            // With transcript "abc" and buffered "abcde", this returns "de".
            return candidate[previousTranscript.Length..];
        }

        // A reply that diverges before covering the whole transcript is new, so the whole
        // buffered text is treated as new.
        return candidate;
    }
}
