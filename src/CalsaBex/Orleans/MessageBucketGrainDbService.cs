using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.Domain.Services;

namespace CalsaBex.Orleans;

/// <summary>
/// The message bucket's access to the session message store: it folds the stored events into
/// messages when the bucket hydrates, and appends the buffered events when it flushes.
/// </summary>
[AutoConstructor]
internal partial class MessageBucketGrainDbService : DomainService
{
    private readonly ISessionMessageStore _sessionMessageStore;

    internal Task<List<SessionMessage>> LoadMessagesAsync(
        SessionId sessionId,
        CancellationToken cancellationToken)
        => _sessionMessageStore.FoldSessionMessagesAsync(sessionId, cancellationToken);

    internal Task<SessionMessageBatchAppendResult> AppendEventsBatchAsync(
        IReadOnlyList<SessionMessageEvent> events,
        CancellationToken cancellationToken)
        => _sessionMessageStore.AppendEventsBatchAsync(events, cancellationToken);
}
