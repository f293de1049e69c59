/*
 * Bundles the triggering state event, its session, the session kind, the matched rule and the
 * action host into one record.
 */
using CalsaBex.Application.Contracts.PostStateActions;
using CalsaBex.DomainServices;

namespace CalsaBex.Orleans.PostStateActions;

public sealed record PostStateActionContext(
    SessionStateReachedEvent Event,
    Session Session,
    ISessionKindDefinition Kind,
    PostStateRuleDefinition Rule,
    ISessionActionHost Host);
