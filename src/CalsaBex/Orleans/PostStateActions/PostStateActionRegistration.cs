/*
 * Runs configured follow-up actions once a session reaches a state, and registers the services
 * they come from. PublishAsync wraps DispatchAsync so no exception reaches the caller.
 * DispatchAsync reads a snapshot through the host and picks the first catalog kind that matches
 * it. It then filters the provider's rules by that kind and the trigger state. Each rule must pass
 * catalog permission, the run outcome, guards on a fresh snapshot, the action's own precondition
 * and a one-time claim in PostStateClaimSet before its action executes. A succeeded terminal
 * action ends the loop for that event.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.PostStateActions;
using CalsaBex.DomainServices;
using CalsaBex.Models;

namespace CalsaBex.Orleans.PostStateActions;

/// <summary>
/// Keeps the "first claim for a run key wins" rule in one place; this is the
/// dispatcher's own bookkeeping only.
/// </summary>
internal sealed class PostStateClaimSet
{
    /// <summary>
    /// Ordinal comparison, so keys that differ only by case are separate claims.
    /// </summary>
    private readonly HashSet<string> _keys;
    /// <summary>
    /// Holds the same keys as _keys in the order they were added, so eviction removes the oldest
    /// claim first.
    /// </summary>
    private readonly Queue<string> _insertionOrder;
    /// <summary>
    /// Maximum number of keys remembered; with zero or less the key just added is evicted at once,
    /// so every claim succeeds.
    /// </summary>
    private int _capacity;
    public PostStateClaimSet(int capacity = 256)
    {
        _capacity = capacity;
        _keys = new HashSet<string>(StringComparer.Ordinal);
        _insertionOrder = new Queue<string>();
    }

    /// <summary>
    /// Returns true the first time a key is seen and false for a repeat while it is still
    /// remembered. Example with capacity 2: claiming A, B, C evicts A, so a later TryClaim(A)
    /// returns true again.
    /// </summary>
    public bool TryClaim(string key)
    {
        // HashSet.Add returns false for a duplicate, so a repeat leaves the queue untouched.
        if (!_keys.Add(key))
        {
            return false;
        }

        _insertionOrder.Enqueue(key);
        // Drops the oldest keys until at most _capacity remain.
        while (_insertionOrder.Count > _capacity)
        {
            _keys.Remove(_insertionOrder.Dequeue());
        }

        return true;
    }
}

/// <summary>
/// Coordinator-side fan-out: takes a state transition event, re-checks the
/// guards against a fresh snapshot, then runs each matching rule's action.
/// Skips are logged at Information; an unregistered action is logged as a
/// Warning and a failed action as an Error.
/// </summary>
internal sealed class PostStateActionDispatcher : IPostStateActionPublisher
{
    private readonly PostStateCatalog _catalog;
    private readonly IPostStateRuleProvider _ruleProvider;
    private readonly ISessionActionHost _host;
    /// <summary>
    /// Claim keys persist in this instance across calls, so the same session, run key and rule
    /// execute at most once while the key is remembered.
    /// </summary>
    private readonly PostStateClaimSet _claims;
    private readonly ILogger<PostStateActionDispatcher> _logger;
    public PostStateActionDispatcher(
        PostStateCatalog catalog,
        IPostStateRuleProvider ruleProvider,
        ISessionActionHost host,
        PostStateClaimSet claims,
        ILogger<PostStateActionDispatcher> logger)
    {
        _catalog = catalog;
        _ruleProvider = ruleProvider;
        _host = host;
        _claims = claims;
        _logger = logger;
    }

    /// <summary>
    /// Every exception from DispatchAsync, including cancellation, is logged here, so the awaiting
    /// caller always completes normally.
    /// </summary>
    public async Task PublishAsync(SessionStateReachedEvent stateEvent, CancellationToken cancellationToken = default)
    {
        try
        {
            await DispatchAsync(stateEvent, cancellationToken);
        }
        catch (Exception ex)
        {
            // Must never change the outcome of the run that already completed.
            _logger.LogError(ex,
                "Post-state dispatch failed for session {SessionId} at {Status}; the run outcome is unchanged",
                stateEvent.SessionId.Value, stateEvent.Status);
        }
    }
    private async Task DispatchAsync(SessionStateReachedEvent stateEvent, CancellationToken cancellationToken)
    {
        // This snapshot only chooses the session kind; guards are checked later against a new
        // snapshot per rule. A null snapshot ends dispatch without logging.
        var initial = await _host.GetSnapshotAsync();
        if (initial is null)
        {
            return;
        }

        // OrderedKinds is sorted by ascending Priority, so the lowest-priority match wins; no
        // match returns silently.
        var kind = _catalog.OrderedKinds.FirstOrDefault(candidate => candidate.Matches(initial.Session));
        if (kind is null)
        {
            return;
        }

        // Rules store the trigger state as the enum member's name, compared with case-sensitive
        // string equality.
        var triggerState = stateEvent.Status.ToString();
        var rules = (await _ruleProvider.GetRulesAsync(cancellationToken))
            .Where(rule => rule.Enabled
                && rule.SessionKind == kind.Key
                && rule.TriggerState == triggerState)
            .ToList();

        // Events without a run id fall back to "status:" plus the state name, so all such events
        // for one state share a claim per rule.
        var runKey = stateEvent.RunId ?? ("status:" + triggerState);
        foreach (var rule in rules)
        {
            // IsAllowed already requires the action to be registered; a rule that fails it is
            // skipped with a Warning.
            var action = _catalog.IsAllowed(rule.SessionKind, rule.TriggerState, rule.Action)
                ? _catalog.FindAction(rule.Action)
                : null;
            if (action is null)
            {
                LogEvaluation(stateEvent, runKey, rule, kind, PostStateActionOutcome.Skipped,
                    "action is not registered", LogLevel.Warning);
                continue;
            }

            // Actions only run after a completed run, or a run without a
            // recorded outcome.
            if (stateEvent.Outcome != RunOutcome.Succeeded && stateEvent.Outcome != RunOutcome.None)
            {
                LogEvaluation(stateEvent, runKey, rule, kind, PostStateActionOutcome.Skipped,
                    $"run outcome is {stateEvent.Outcome}");
                continue;
            }

            // Re-read for each rule because an earlier action in this loop may have changed the
            // session.
            var current = await _host.GetSnapshotAsync();
            var guardFailure = GetGuardFailure(current, stateEvent.Status);
            if (guardFailure is not null)
            {
                LogEvaluation(stateEvent, runKey, rule, kind, PostStateActionOutcome.Skipped, guardFailure);
                continue;
            }

            // Non-null here because GetGuardFailure reports a null snapshot as a failure.
            var context = new PostStateActionContext(stateEvent, current!.Session, kind, rule, _host);
            if (!action.CanRun(context))
            {
                LogEvaluation(stateEvent, runKey, rule, kind, PostStateActionOutcome.Skipped,
                    "action precondition is not met");
                continue;
            }

            // The claim is taken only after all checks pass, so a skipped rule can still run on a
            // later event with the same key. Format: sessionId|runKey|ruleId.
            var claimKey = $"{stateEvent.SessionId.Value}|{runKey}|{rule.Id}";
            if (!_claims.TryClaim(claimKey))
            {
                LogEvaluation(stateEvent, runKey, rule, kind, PostStateActionOutcome.Skipped,
                    "already claimed for this run");
                continue;
            }

            PostStateActionResult result;
            try
            {
                // The claim stays taken even if the action fails or throws, so that rule is not
                // retried for the same key.
                result = await action.ExecuteAsync(context);
            }
            catch (Exception ex)
            {
                result = PostStateActionResult.Failed(ex.Message);
                _logger.LogError(ex, "Post-state action {Action} threw for session {SessionId}",
                    action.Key, stateEvent.SessionId.Value);
            }

            // Failed results log at Error; succeeded and skipped ones at Information.
            LogEvaluation(stateEvent, runKey, rule, kind, result.Outcome, result.Detail,
                result.Outcome == PostStateActionOutcome.Failed ? LogLevel.Error : LogLevel.Information);

            // Terminal actions must not be followed by further actions on the
            // same run.
            if (result.Outcome == PostStateActionOutcome.Succeeded && action.Terminal)
            {
                // Only a succeeded terminal action stops the loop; a skipped or failed one lets
                // later rules run.
                break;
            }
        }
    }

    /// <summary>
    /// Returns null when every guard still holds, otherwise a short human-
    /// readable reason the fired action must be skipped.
    /// </summary>
    private static string? GetGuardFailure(PostStateSessionSnapshot? current, SessionStatus triggerStatus)
    {
        if (current is null)
        {
            return "session no longer exists";
        }

        // Checked before the status comparison so an archived session gets this specific reason.
        if (current.Session.Status == SessionStatus.Archived)
        {
            return "session is already archived";
        }

        if (current.Session.Status != triggerStatus)
        {
            return $"session status changed to {current.Session.Status}";
        }

        // A queued message blocks the action even when the status is unchanged.
        if (current.HasPendingMessages)
        {
            return "a message is queued";
        }

        return null;
    }

    private void LogEvaluation(
        SessionStateReachedEvent stateEvent,
        string runKey,
        PostStateRuleDefinition rule,
        ISessionKindDefinition kind,
        PostStateActionOutcome result,
        string? detail,
        LogLevel level = LogLevel.Information)
    {
        // One structured entry per evaluated rule; a null detail is logged as an empty string.
        _logger.Log(
            level,
            "Post-state rule evaluated: sessionId={SessionId} runKey={RunKey} ruleId={RuleId} kind={Kind} " +
            "triggerState={TriggerState} action={Action} result={Result} detail={Detail}",
            stateEvent.SessionId.Value,
            runKey,
            rule.Id,
            kind.Key,
            rule.TriggerState,
            rule.Action,
            result,
            detail ?? string.Empty);
    }
}

public static class PostStateActionServiceCollectionExtensions
{
    /// <summary>
    /// Wires the post-state action catalog, its built-in kind/action and the
    /// FrontendConfig-backed rule provider.
    /// </summary>
    public static IServiceCollection AddPostStateActions(this IServiceCollection services)
    {
        // The interface registration resolves this same instance, so both consumers share one
        // catalog.
        services.AddSingleton<PostStateCatalog>();
        services.AddSingleton<CalsaBex.Application.Contracts.PostStateActions.IPostStateActionCatalog>(sp =>
            sp.GetRequiredService<PostStateCatalog>());
        services.AddSingleton<IPostStateRuleProvider, FrontendConfigPostStateRuleProvider>();
        // Kinds and actions are added as multiple registrations that the catalog receives as
        // collections; further registrations extend them, and repeated keys are dropped there.
        services.AddSingleton<ISessionKindDefinition, Registrations.AiCommitSessionKind>();
        services.AddSingleton<IPostStateAction, Registrations.ArchivePostStateAction>();
        return services;
    }
}
