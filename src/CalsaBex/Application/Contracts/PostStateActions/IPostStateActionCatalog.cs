/*
 * Lists post-state kinds, actions and default rules, and answers whether an action is allowed for
 * a session kind and trigger state.
 */
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.PostStateActions;

public interface IPostStateActionCatalog
{
    IReadOnlyList<PostStateKindDescriptor> Kinds { get; }
    IReadOnlyList<PostStateActionDescriptor> Actions { get; }
    IReadOnlyList<PostStateRuleDefinition> DefaultRules { get; }
    bool IsAllowed(string sessionKind, string triggerState, string action);
}
