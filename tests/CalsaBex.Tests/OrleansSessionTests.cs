/*
 * Tests session rules that run without a cluster: the static concurrency limit, executor stage
 * selection, hero continuation mode, scope-suggestion reply parsing, AI commit session detection,
 * notification reading and the archive commit probe. Most tests call static resolvers directly
 * with chosen enum values. The concurrency test changes process-wide state and undoes it in a
 * finally block, and the probe test runs the git executable against a temp repository it deletes
 * afterwards.
 */
using System.Diagnostics;
using CalsaBex.Application.Contracts.Dto.ScopeSuggestion;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.Orleans.Handlers;
using CalsaBex.Orleans.PostStateActions.Registrations;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CalsaBex.Tests;

public sealed class OrleansSessionTests
{
    [Fact]
    public void Concurrency_limit_refuses_a_new_session_until_a_slot_is_freed()
    {
        var first = SessionId.New();
        var second = SessionId.New();
        var third = SessionId.New();
        // The manager is static and shared by the whole process, so the finally block frees every
        // slot this test may hold.
        SessionConcurrencyManager.Initialize(2);
        try
        {
            Assert.True(SessionConcurrencyManager.TryActivateSession(first).Allowed);
            Assert.True(SessionConcurrencyManager.TryActivateSession(second).Allowed);
            // Activating an already active session again is allowed and takes no second slot,
            // since the third session is refused at a count of 2.
            Assert.True(SessionConcurrencyManager.TryActivateSession(first).Allowed);

            var refused = SessionConcurrencyManager.TryActivateSession(third);
            Assert.False(refused.Allowed);
            Assert.Equal((2, 2), (refused.CurrentActiveCount, refused.MaxLimit));

            SessionConcurrencyManager.DeactivateSession(first);
            // Freeing the first session's slot makes room for the third.
            Assert.True(SessionConcurrencyManager.TryActivateSession(third).Allowed);
        }
        finally
        {
            SessionConcurrencyManager.DeactivateSession(first);
            SessionConcurrencyManager.DeactivateSession(second);
            SessionConcurrencyManager.DeactivateSession(third);
        }
    }

    [Fact]
    public void Proposal_messages_route_to_their_stage_and_plain_messages_to_the_status_stage()
    {
        // A proposal-generation message selects Generate even when the session status is Archived.
        Assert.Equal(ProposalStageExecutorKey.Generate, SessionExecutorSelectionResolver.ResolveStageKey(
            MessageAssociationType.ProposalGeneration, SessionType.Proposal, SessionStatus.Archived));
        // A plain message with the extra Archived status resolves to Archive; without it,
        // WaitingForReply resolves to Execute.
        Assert.Equal(ProposalStageExecutorKey.Archive, SessionExecutorSelectionResolver.ResolveStageKey(
            MessageAssociationType.None, SessionType.Proposal, SessionStatus.WaitingForReply, SessionStatus.Archived));
        Assert.Equal(ProposalStageExecutorKey.Execute, SessionExecutorSelectionResolver.ResolveStageKey(
            MessageAssociationType.None, SessionType.Proposal, SessionStatus.WaitingForReply));
        // A chat session gets no proposal stage, even for a proposal-execution message.
        Assert.Null(SessionExecutorSelectionResolver.ResolveStageKey(
            MessageAssociationType.ProposalExecution, SessionType.Chat, SessionStatus.Executing));
    }

    [Fact]
    public void Hero_continuation_keeps_readonly_only_for_chat_or_proposal_drafting()
    {
        // Readonly is kept for a chat and for proposal drafting in the Generate stage, but the
        // Execute stage switches it to Edit.
        Assert.Equal(MessageMode.Readonly, SessionGrain.ResolveHeroContinuationMode(
            SessionType.Chat, SessionStatus.Completed, null, MessageMode.Readonly));
        Assert.Equal(MessageMode.Readonly, SessionGrain.ResolveHeroContinuationMode(
            SessionType.Proposal, SessionStatus.Drafting, ProposalStageExecutorKey.Generate, MessageMode.Readonly));
        Assert.Equal(MessageMode.Edit, SessionGrain.ResolveHeroContinuationMode(
            SessionType.Proposal, SessionStatus.Executing, ProposalStageExecutorKey.Execute, MessageMode.Readonly));
    }

    [Fact]
    public void Scope_reply_keeps_only_shown_candidates_and_demotes_read_only_edits()
    {
        // api may be edited and carries an owner project; docs is read-only.
        var candidates = new List<ScopeCandidateDto>
        {
            new() { Kind = "repository", Id = "api", CanEdit = true, OwnerProjectName = "Shop" },
            new() { Kind = "repository", Id = "docs", CanEdit = false }
        };
        // The JSON sits in a fenced block with prose around it; one kind is capitalized, docs is
        // asked for as editable, and ghost is not a shown candidate.
        const string reply = """
            Here is my pick:
            ```json
            {"editable":[{"kind":"Repository","id":"api","reason":"handlers"},{"kind":"repository","id":"docs"},{"kind":"repository","id":"ghost"}],
             "reference":[],"summary":"API work"}
            ```
            """;

        Assert.True(ScopeSuggestionResponseParser.TryParse(reply, candidates, out var result));
        // api matches despite the kind casing and takes its OwnerProjectName from the candidate.
        Assert.Equal(["api"], result.Editable!.Select(item => item.Id));
        Assert.Equal("Shop", result.Editable![0].OwnerProjectName);
        // docs, asked for as editable but not editable, is moved to reference, and ghost is
        // dropped, giving a DroppedCount of 1.
        Assert.Equal(["docs"], result.Reference!.Select(item => item.Id));
        Assert.Equal(1, result.DroppedCount);
        Assert.True(result.Matched);
        Assert.False(ScopeSuggestionResponseParser.TryParse("no json here", candidates, out _));
    }

    [Fact]
    public void Ai_commit_session_kind_matches_sessions_dispatched_with_the_auto_compose_prompt()
    {
        // The test expects this dispatch prompt id to mark an AI commit session, and an unrelated
        // prompt id not to.
        var session = new Session(SessionId.New(), ProjectId.New(), SessionCode.From(1), "commit", SessionType.Chat)
        {
            Metadata = AutoTaskDispatchMetadata.Upsert(null, "dispatched", promptId: "Auto-Compose-Commit.v2")
        };
        var kind = new AiCommitSessionKind();

        Assert.True(kind.Matches(session));
        session.Metadata = AutoTaskDispatchMetadata.Upsert(null, "dispatched", promptId: "research-investigation");
        Assert.False(kind.Matches(session));
    }

    [Fact]
    public async Task Notification_read_skips_sources_that_report_nothing_or_fail()
    {
        // One source returns a payload, one returns null and one throws.
        var sources = new ISessionNotificationSource[]
        {
            new Source("progress", _ => Task.FromResult<string>("{\"completed\":1}")),
            new Source("empty", _ => Task.FromResult<string>(null!)),
            new Source("broken", _ => throw new InvalidOperationException("unreadable"))
        };

        // The null payload and the failing source are skipped rather than stopping the read,
        // leaving one notification.
        var notifications = await SessionNotificationChannel.ReadAllAsync(
            SessionId.New(), sources, NullLogger.Instance, CancellationToken.None);

        var only = Assert.Single(notifications);
        Assert.Equal(("progress", "{\"completed\":1}"), (only.Kind, only.PayloadJson));
    }

    [Fact]
    public void Archive_commit_probe_sees_only_commits_made_since_the_given_time()
    {
        var repository = Directory.CreateTempSubdirectory("archive-probe-").FullName;
        try
        {
            Git(repository, "init", "-q");
            File.WriteAllText(Path.Combine(repository, "a.txt"), "a");
            Git(repository, "add", "a.txt");
            // The identity is passed inline so the commit works without any global git
            // configuration.
            Git(repository, "-c", "user.name=t", "-c", "user.email=t@example.com", "commit", "-q", "-m", "a");

            // A commit made now is after one hour ago but before one hour from now; a missing
            // directory is expected to give false rather than throw.
            Assert.True(MonoSpecArchiveCommitProbe.HasCommitSince(repository, DateTime.UtcNow.AddHours(-1)));
            Assert.False(MonoSpecArchiveCommitProbe.HasCommitSince(repository, DateTime.UtcNow.AddHours(1)));
            Assert.False(MonoSpecArchiveCommitProbe.HasCommitSince(Path.Combine(repository, "missing"), DateTime.UtcNow.AddHours(-1)));
        }
        finally
        {
            Directory.Delete(repository, recursive: true);
        }
    }

    /// <summary>
    /// Runs git in the directory and fails the test on a non-zero exit; ArgumentList passes each
    /// argument as is, with no quoting.
    /// </summary>
    private static void Git(string directory, params string[] arguments)
    {
        var startInfo = new ProcessStartInfo("git") { WorkingDirectory = directory, UseShellExecute = false };
        foreach (var argument in arguments)
        {
            startInfo.ArgumentList.Add(argument);
        }

        using var process = Process.Start(startInfo)!;
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
    }

    /// <summary>
    /// Adapts a kind name and a read delegate to the notification source interface.
    /// </summary>
    private sealed class Source(string kind, Func<CancellationToken, Task<string>> read) : ISessionNotificationSource
    {
        public string Kind => kind;

        public Task<string> ReadPayloadJsonAsync(CancellationToken cancellationToken) => read(cancellationToken);
    }
}
