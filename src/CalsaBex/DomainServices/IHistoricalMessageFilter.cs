using CalsaBex.Models;

namespace CalsaBex.DomainServices;

/// <summary>
/// Domain service for filtering historical messages
/// Only returns messages from the latest Claude session
/// </summary>
public interface IHistoricalMessageFilter
{
    /// <summary>
    /// Filter messages to only include the latest Claude session
    /// </summary>
    /// <param name="allMessages">All messages from SignalR history or JSONL file</param>
    /// <returns>Filtered messages including only latest session</returns>
    List<SessionMessage> FilterToLatestSessionOnly(List<SessionMessage> allMessages);
}
