/*
 * Builds a fixed catalog of session kinds and post-state actions from their registered
 * implementations, keeping the first registration of each key. Kinds are ordered by Priority so
 * the dispatcher can take the first match. Descriptors and default rules are computed once in the
 * constructor and returned unchanged. IsAllowed and FindAction answer per-rule lookups during
 * dispatch.
 */
using Microsoft.Extensions.Logging;
using CalsaBex.Application.Contracts.PostStateActions;

namespace CalsaBex.Orleans.PostStateActions;

/// <summary>
/// Built once from the registered session kinds and post-state actions and
/// exposed through <see cref="IPostStateActionCatalog"/>.
/// </summary>
public sealed class PostStateCatalog : IPostStateActionCatalog
{
    private readonly IReadOnlyList<ISessionKindDefinition> _kinds;
    private readonly IReadOnlyList<IPostStateAction> _actions;
    private readonly IReadOnlyList<PostStateKindDescriptor> _kindDescriptors;
    private readonly IReadOnlyList<PostStateActionDescriptor> _actionDescriptors;
    private readonly IReadOnlyList<PostStateRuleDefinition> _defaultRules;
    public PostStateCatalog(
        IEnumerable<ISessionKindDefinition> kinds,
        IEnumerable<IPostStateAction> actions,
        ILogger<PostStateCatalog> logger)
    {
        // Deduplication runs before sorting, so the first registration of a key survives whatever
        // its priority. OrderBy is stable, so equal priorities keep registration order.
        _kinds = DistinctByKey(kinds, kind => kind.Key, "session kind", logger)
            .OrderBy(kind => kind.Priority)
            .ToList();
        _actions = DistinctByKey(actions, action => action.Key, "post-state action", logger).ToList();

        // TriggerStates and ActionKeys are copied into lists here, so descriptors reflect their
        // values at construction.
        _kindDescriptors = _kinds
            .Select(kind => new PostStateKindDescriptor(
                kind.Key, kind.LabelKey, kind.DescriptionKey,
                kind.TriggerStates.ToList(), kind.ActionKeys.ToList()))
            .ToList();
        _actionDescriptors = _actions
            .Select(action => new PostStateActionDescriptor(action.Key, action.LabelKey, action.Terminal))
            .ToList();
        // Default rules are concatenated in kind priority order and are not deduplicated.
        _defaultRules = _kinds.SelectMany(kind => kind.DefaultRules).ToList();
    }

    public IReadOnlyList<PostStateKindDescriptor> Kinds => _kindDescriptors;

    public IReadOnlyList<PostStateActionDescriptor> Actions => _actionDescriptors;

    /// <summary>
    /// The default rules declared by the registered session kinds.
    /// </summary>
    public IReadOnlyList<PostStateRuleDefinition> DefaultRules => _defaultRules;
    internal IReadOnlyList<ISessionKindDefinition> OrderedKinds => _kinds;
    /// <summary>
    /// Exact ordinal key match; returns null for an unknown key.
    /// </summary>
    internal IPostStateAction? FindAction(string actionKey)
        => _actions.FirstOrDefault(action => action.Key == actionKey);
    /// <summary>
    /// All four must hold: the kind exists, it lists the trigger state, it lists the action key,
    /// and that action is registered. For example, a kind listing an action key with no registered
    /// action yields false.
    /// </summary>
    public bool IsAllowed(string sessionKind, string triggerState, string action)
    {
        var kind = _kinds.FirstOrDefault(candidate => candidate.Key == sessionKind);
        return kind is not null
            && kind.TriggerStates.Any(state => state.Key == triggerState)
            && kind.ActionKeys.Contains(action, StringComparer.Ordinal)
            && _actions.Any(candidate => candidate.Key == action);
    }

    /// <summary>
    /// Keeps the first item for each key in enumeration order and logs a warning for every later
    /// duplicate.
    /// </summary>
    private static List<T> DistinctByKey<T>(
        IEnumerable<T> items,
        Func<T, string> keySelector,
        string itemLabel,
        ILogger logger)
    {
        var result = new List<T>();
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var item in items)
        {
            var key = keySelector(item);
            if (!seen.Add(key))
            {
                logger.LogWarning("Ignoring duplicate registration of {ItemLabel} '{Key}'; the first registration wins", itemLabel, key);
                continue;
            }

            result.Add(item);
        }

        return result;
    }
}
