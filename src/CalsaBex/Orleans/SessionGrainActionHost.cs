/*
 * Gives post-state actions a view of the owning session grain: a fresh snapshot loaded through a
 * repository unit of work, and an archive step that builds on that snapshot.
 */
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans.PostStateActions;

namespace CalsaBex.Orleans;

internal sealed class SessionGrainActionHost(SessionGrain owner) : ISessionActionHost
{
    public async Task<PostStateSessionSnapshot?> GetSnapshotAsync()
    {
        var sessionId = owner.RuntimeContext.State.SessionId;
        var session = await owner.RuntimeContext.RunInUoWAsync<ISessionRepository, Session?>(async r => await r.FindAsync(sessionId));
        if (session is null)
        {
            return null;
        }
        // The pending flag comes from the grain's own state, not the repository, so it reflects
        // messages queued in this grain at call time.
        return new PostStateSessionSnapshot(session, owner.RuntimeContext.State.PendingMessages.Count > 0);
    }

    public async Task<PostStateActionResult> ArchiveAsync()
    {
        var snapshot = await GetSnapshotAsync();
        if (snapshot is null)
        {
            return PostStateActionResult.Skipped("session no longer exists");
        }
        // Only chat sessions are archived here; a missing or non-chat session yields a Skipped
        // result with a reason instead of an exception.
        if (snapshot.Session.Type != SessionType.Chat)
        {
            return PostStateActionResult.Skipped($"archive is not available for {snapshot.Session.Type} sessions");
        }
        await owner.ChatSessionComponent.ArchiveChatAsync(snapshot.Session.Id);
        return PostStateActionResult.Succeeded();
    }
}
