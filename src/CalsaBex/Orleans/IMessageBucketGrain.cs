using CalsaBex.DomainServices;

namespace CalsaBex.Orleans;

/// <summary>
/// Grain interface for message bucket management.
/// Manages message updates with batch saving.
/// </summary>
[Alias("CalsaBex.Orleans.IMessageBucketGrain")]
public interface IMessageBucketGrain : IGrainWithStringKey
{
    /// <summary>
    /// Gets all messages from the bucket.
    /// Uses AlwaysInterleave to allow concurrent reads.
    /// </summary>
    [Alias("GetMessagesAsync")]
    [AlwaysInterleave]
    Task<List<SessionMessageSnapshot>> GetMessagesAsync();

    /// <summary>
    /// Gets a specific message by ID.
    /// Uses AlwaysInterleave to allow concurrent reads.
    /// </summary>
    [Alias("GetMessageAsync")]
    [AlwaysInterleave]
    Task<SessionMessageSnapshot?> GetMessageAsync(Guid messageId);

    /// <summary>
    /// Stores a normalized projection update for message accumulation.
    /// </summary>
    [Alias("AppendEventAsync")]
    Task<SessionMessageSnapshot?> AppendEventAsync(SessionMessageEvent @event);

    /// <summary>
    /// Updates only the MetadataJson for an existing message.
    /// </summary>
    [Alias("UpdateMessageMetadataAsync")]
    Task<bool> UpdateMessageMetadataAsync(Guid messageId, string? metadataJson);

    /// <summary>
    /// Deletes a message from the grain and schedules its removal from the database.
    /// </summary>
    [Alias("DeleteMessageAsync")]
    Task<bool> DeleteMessageAsync(Guid messageId);

    /// <summary>
    /// Immediately saves all pending changes to database.
    /// </summary>
    [Alias("FlushAsync")]
    Task FlushAsync();

    /// <summary>
    /// Retries the last failed flush operation.
    /// </summary>
    [Alias("RetryFlushAsync")]
    Task RetryFlushAsync();

    /// <summary>
    /// Ensures the grain is activated into memory.
    /// </summary>
    [Alias("EnsureActivatedAsync")]
    [AlwaysInterleave]
    Task EnsureActivatedAsync();

    /// <summary>
    /// Gets the current status of this MessageBucketGrain instance.
    /// </summary>
    [Alias("GetStatusAsync")]
    [AlwaysInterleave]
    Task<MessageBucketGrainStatus> GetStatusAsync();
}
