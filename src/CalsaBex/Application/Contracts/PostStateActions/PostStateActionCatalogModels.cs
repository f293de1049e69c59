/*
 * Describes post-state action catalogs: session kinds with their trigger states and allowed action
 * keys, actions with a terminal flag, and rules that tie a kind, a state and an action together.
 * EmptyPostStateActionCatalog is a catalog with no entries.
 */
namespace CalsaBex.Application.Contracts.PostStateActions;

public sealed record PostStateTriggerStateDescriptor(
    string Key,
    string LabelKey);

public sealed record PostStateRuleDefinition(
    string Id,
    string SessionKind,
    string TriggerState,
    string Action,
    bool Enabled);

public sealed record PostStateKindDescriptor(
    string Key,
    string LabelKey,
    string DescriptionKey,
    IReadOnlyList<PostStateTriggerStateDescriptor> TriggerStates,
    IReadOnlyList<string> ActionKeys);

public sealed record PostStateActionDescriptor(
    string Key,
    string LabelKey,
    bool Terminal);

public sealed class EmptyPostStateActionCatalog : IPostStateActionCatalog
{
    /// <summary>
    /// Shared singleton; every list is an empty array, so instances hold no state of their own.
    /// </summary>
    public static EmptyPostStateActionCatalog Instance { get; } = new();

    public IReadOnlyList<PostStateKindDescriptor> Kinds { get; } = Array.Empty<PostStateKindDescriptor>();

    public IReadOnlyList<PostStateActionDescriptor> Actions { get; } = Array.Empty<PostStateActionDescriptor>();

    public IReadOnlyList<PostStateRuleDefinition> DefaultRules { get; } = Array.Empty<PostStateRuleDefinition>();

    /// <summary>
    /// Rejects every combination regardless of input, since the catalog holds no kinds, actions or
    /// rules.
    /// </summary>
    public bool IsAllowed(string sessionKind, string triggerState, string action) => false;
}
