/*
 * Declares the contracts for post-state actions. They cover publishing state-reached events,
 * supplying rules, session kinds that match a session and expose trigger states, action keys and
 * default rules, runnable actions, and a host giving a snapshot and archiving. Two enums name the
 * run and action outcomes.
 */
using CalsaBex.Application.Contracts.PostStateActions;
using CalsaBex.DomainServices;

namespace CalsaBex.Orleans.PostStateActions;

public interface IPostStateActionPublisher
{
    Task PublishAsync(
        SessionStateReachedEvent stateEvent,
        CancellationToken cancellationToken = default);
}

public interface IPostStateRuleProvider
{
    Task<IReadOnlyList<PostStateRuleDefinition>> GetRulesAsync(
        CancellationToken cancellationToken = default);
}

public interface ISessionKindDefinition
{
    string Key { get; }
    int Priority { get; }
    string LabelKey { get; }
    string DescriptionKey { get; }
    IReadOnlyList<PostStateTriggerStateDescriptor> TriggerStates { get; }
    IReadOnlyList<string> ActionKeys { get; }
    IReadOnlyList<PostStateRuleDefinition> DefaultRules { get; }
    bool Matches(Session session);
}

public interface IPostStateAction
{
    string Key { get; }
    string LabelKey { get; }
    bool Terminal { get; }
    /// <summary>
    /// CanRun and ExecuteAsync take the same context type, so a check and its run see the same
    /// inputs.
    /// </summary>
    bool CanRun(PostStateActionContext context);
    Task<PostStateActionResult> ExecuteAsync(PostStateActionContext context);
}

public interface ISessionActionHost
{
    Task<PostStateSessionSnapshot> GetSnapshotAsync();
    Task<PostStateActionResult> ArchiveAsync();
}

/// <summary>
/// None is a member of its own, alongside the three run results.
/// </summary>
public enum RunOutcome
{
    Succeeded,
    Failed,
    Cancelled,
    None
}

public enum PostStateActionOutcome
{
    Succeeded,
    Skipped,
    Failed
}
