namespace CalsaBex.Application.Contracts.Dto;

public static class HeroScenarioLockReasons
{
    /// <summary>
    /// Lock reason string persisted on the grain; it must stay identical across releases to keep
    /// reading stored locks.
    /// </summary>
    public const string FallbackRequired = "fallback-required";
}

/// <summary>
/// String constants rather than C# enums because the values cross the RPC service
/// boundary (DTO) and the cluster boundary (grain lock reasons are persisted minimal
/// reason strings). They MUST remain plain strings on the wire/grain side so the
/// contract stays additive and renderer/grain can interoperate without a shared enum
/// carrier library.
/// </summary>
public static class HeroScenarioRosterKinds
{
    /// <summary>
    /// Normal evaluation against the scenario's persisted <c>NormalEvaluationRoster</c>.
    /// Default for every scenario and the only kind that ever exists in renderer view-models
    /// before a stored scenario has been touched by the new fallback flow.
    /// </summary>
    public const string Standard = "standard";

    /// <summary>
    /// Recovery evaluation against the project default roster kind. Only produced by the
    /// restricted "Select Fallback Agent" action after the scenario is locked for fallback.
    /// </summary>
    public const string Fallback = "fallback";
}
