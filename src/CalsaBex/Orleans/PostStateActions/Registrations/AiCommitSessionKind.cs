/*
 * Defines the "ai-commit" session kind for post-state actions. A session matches when its metadata
 * holds an auto-compose commit prompt id. The kind offers only the ExecutionCompleted trigger and
 * the archive action, and its single default rule pairs the two.
 */
using System.Collections.Generic;
using CalsaBex.Application.Contracts.PostStateActions;
using CalsaBex.Models;

namespace CalsaBex.Orleans.PostStateActions.Registrations;

internal sealed class AiCommitSessionKind : ISessionKindDefinition
{
    public const string KindKey = "ai-commit";
    public const string DefaultRuleId = "ai-commit-auto-archive";

    public string Key => KindKey;

    public int Priority => 100;

    public string LabelKey => "settings.postStateActions.kinds.aiCommit.label";

    public string DescriptionKey => "settings.postStateActions.kinds.aiCommit.description";

    public bool Matches(CalsaBex.DomainServices.Session session)
    {
        // Reads the prompt id from the session metadata and then checks it; a session without such
        // an id does not match.
        return AutoComposeCommitPrompt.IsAutoComposeCommitPromptId(
            AutoComposeCommitPrompt.ReadPromptIdFromMetadata(session.Metadata));
    }

    public IReadOnlyList<PostStateTriggerStateDescriptor> TriggerStates { get; } =
    [
        new("ExecutionCompleted", "settings.postStateActions.states.executionCompleted")
    ];

    public IReadOnlyList<string> ActionKeys { get; } = [ArchivePostStateAction.ActionKey];

    public IReadOnlyList<PostStateRuleDefinition> DefaultRules { get; } =
    [
        new(DefaultRuleId, KindKey, "ExecutionCompleted", ArchivePostStateAction.ActionKey, true)
    ];
}
