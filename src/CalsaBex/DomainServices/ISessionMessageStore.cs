/*
 * Message store driven by events: writes append single or batched SessionMessageEvent records, and
 * reads fold a session's events into SessionMessage objects. Delete and metadata updates are
 * exposed per message id and report a bool.
 */
using CalsaBex.Models;

namespace CalsaBex.DomainServices
{
    public interface ISessionMessageStore
    {
        Task AppendEventAsync(
            SessionMessageEvent @event,
            CancellationToken cancellationToken = default);

        Task<SessionMessageBatchAppendResult> AppendEventsBatchAsync(
            IReadOnlyList<SessionMessageEvent> events,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Folding returns the whole session's messages as a list, while GetMessageAsync returns
        /// one message by id or null.
        /// </summary>
        Task<List<SessionMessage>> FoldSessionMessagesAsync(
            SessionId sessionId,
            CancellationToken cancellationToken = default);

        Task<SessionMessage?> GetMessageAsync(
            Guid messageId,
            CancellationToken cancellationToken = default);

        Task<bool> DeleteMessageAsync(
            Guid messageId,
            CancellationToken cancellationToken = default);

        Task<bool> UpdateMessageMetadataAsync(
            Guid messageId,
            Dictionary<string, object> metadata,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Compaction and shard-key resolution both work per session, so a caller needs the session
        /// id, not a message id.
        /// </summary>
        Task CompactSessionAsync(
            SessionId sessionId,
            CancellationToken cancellationToken = default);

        Task<string> ResolveShardKeyAsync(
            SessionId sessionId,
            CancellationToken cancellationToken = default);
    }
}
