/*
 * Narrows a session's message history to what should be shown again. Messages are sorted first,
 * and only one-shot sessions are then cut down to their latest run. The cut prefers the
 * IsResultMessage flag, then a ResultContentBlock in the content, and keeps everything from the
 * second-to-last result marker onward. With one marker it keeps the whole history, and with none
 * it starts after the last gap of more than ten minutes. The static entry point logs nothing,
 * while the instance method passes its logger through.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Models;

namespace CalsaBex.DomainServices;

public class HistoricalMessageFilter : IHistoricalMessageFilter
{
    private readonly ILogger<HistoricalMessageFilter> _logger;

    public HistoricalMessageFilter(ILogger<HistoricalMessageFilter> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Other session types get the whole sorted list back.
    /// </summary>
    public static List<SessionMessage> SelectVisibleHistory(
        SessionType sessionType,
        List<SessionMessage> allMessages)
    {
        var orderedMessages = OrderChronologically(allMessages);
        if (sessionType != SessionType.OneShot)
        {
            return orderedMessages;
        }

        return FilterToLatestSessionOnlyCore(orderedMessages);
    }

    /// <summary>
    /// Trims whatever the session type, with logging.
    /// </summary>
    public List<SessionMessage> FilterToLatestSessionOnly(List<SessionMessage> allMessages)
    {
        return FilterToLatestSessionOnlyCore(OrderChronologically(allMessages), _logger);
    }

    private static List<SessionMessage> FilterToLatestSessionOnlyCore(
        List<SessionMessage> allMessages,
        ILogger<HistoricalMessageFilter>? logger = null)
    {
        // Empty and single-message lists come back as the same sorted list instance, with no copy
        // made.
        if (allMessages.Count == 0)
        {
            logger?.LogDebug("No messages to filter");
            return allMessages;
        }

        if (allMessages.Count == 1)
        {
            logger?.LogDebug("Only one message, no filtering needed");
            return allMessages;
        }

        // Example: flags at indexes 2, 5 and 8 of ten messages give StartIndex 5 and MatchCount 2,
        // so messages 5 to 9 are kept, including the earlier result message itself.
        var resultMessageAnalysis = AnalyzeResultBoundaries(allMessages, message => message.IsResultMessage);

        if (resultMessageAnalysis is { StartIndex: { } resultMessageStartIndex, MatchCount: >= 2 })
        {
            logger?.LogInformation(
                "Found second-most-recent result boundary at index {Index} using IsResultMessage flag",
                resultMessageStartIndex);
            return allMessages.Skip(resultMessageStartIndex).ToList();
        }

        // Runs only when the flag gave fewer than two matches, so two content blocks can still cut
        // a history that has one flagged message.
        var resultBlockAnalysis = AnalyzeResultBoundaries(allMessages, HasResultContentBlock);

        if (resultBlockAnalysis is { StartIndex: { } blockStartIndex, MatchCount: >= 2 })
        {
            logger?.LogInformation(
                "Found second-most-recent result boundary at index {Index} using ResultContentBlock",
                blockStartIndex);
            return allMessages.Skip(blockStartIndex).ToList();
        }

        // At least one signal found a single marker, so the time gap heuristic is not allowed to
        // cut the history.
        if (resultMessageAnalysis.MatchCount > 0 || resultBlockAnalysis.MatchCount > 0)
        {
            logger?.LogInformation(
                "Only one identifiable result boundary found (flag count: {FlagCount}, content count: {ContentCount}); returning full history",
                resultMessageAnalysis.MatchCount,
                resultBlockAnalysis.MatchCount);
            return allMessages;
        }

        logger?.LogDebug("No result message found, using time gap heuristic");
        return FilterByTimeGap(allMessages, logger);
    }

    private static bool HasResultContentBlock(SessionMessage message)
    {
        return message.ContentBlocks.OfType<ResultContentBlock>().Any();
    }

    /// <summary>
    /// Walks backward from the newest message and stops at the second match. StartIndex is the
    /// index of the last match seen: the second-newest match when two are found, the only match
    /// when there is one, and null when there are none.
    /// </summary>
    private static ResultBoundaryAnalysis AnalyzeResultBoundaries(
        List<SessionMessage> allMessages,
        Func<SessionMessage, bool> predicate)
    {
        var matchCount = 0;
        int? startIndex = null;

        for (var i = allMessages.Count - 1; i >= 0; i--)
        {
            if (!predicate(allMessages[i]))
            {
                continue;
            }

            matchCount++;
            startIndex = i;

            if (matchCount == 2)
            {
                return new ResultBoundaryAnalysis(startIndex, matchCount);
            }
        }

        return new ResultBoundaryAnalysis(startIndex, matchCount);
    }

    private readonly record struct ResultBoundaryAnalysis(int? StartIndex, int MatchCount);

    private static List<SessionMessage> FilterByTimeGap(
        List<SessionMessage> allMessages,
        ILogger<HistoricalMessageFilter>? logger = null)
    {
        // Each later gap above the limit moves startIndex, so the last such gap wins. Example:
        // messages at minutes 0, 3, 20 and 22 give a 17-minute gap at index 2, so indexes 2 and 3
        // are kept.
        const double sessionGapMinutes = 10.0;
        var startIndex = 0;
        var previousTimestamp = allMessages[0].Timestamp;

        for (var i = 1; i < allMessages.Count; i++)
        {
            var currentTimestamp = allMessages[i].Timestamp;
            var gap = (currentTimestamp - previousTimestamp).TotalMinutes;

            if (gap > sessionGapMinutes)
            {
                startIndex = i;
                logger?.LogDebug(
                    "Found session gap of {Gap} minutes at index {Index}",
                    gap,
                    i);
            }

            previousTimestamp = currentTimestamp;
        }

        if (startIndex > 0)
        {
            logger?.LogInformation(
                "Using time gap heuristic, starting from index {Index}",
                startIndex);
        }
        else
        {
            logger?.LogDebug("No significant time gaps found, returning all messages");
        }

        return allMessages.Skip(startIndex).ToList();
    }

    private static List<SessionMessage> OrderChronologically(List<SessionMessage> allMessages)
    {
        // Creation time and then id break timestamp ties. The result is a new list, and the
        // caller's list keeps its own order.
        return allMessages
            .OrderBy(message => message.Timestamp)
            .ThenBy(message => message.CreationTime)
            .ThenBy(message => message.Id)
            .ToList();
    }
}
