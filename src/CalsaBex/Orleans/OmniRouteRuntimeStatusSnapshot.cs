/*
 * Carries a runtime's current state between Orleans grains and callers as a plain serializable
 * value, pairing the status with process, timing and error details; string fields default to empty
 * rather than null.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.OmniRouteRuntimeStatusSnapshot")]
public sealed class OmniRouteRuntimeStatusSnapshot
{
    [Id(0)]
    public OmniRouteRuntimeStatusKind Status { get; set; }

    /// <summary>
    /// Orleans matches fields by Id rather than declaration order, so StatusMessage keeps Id 8 and
    /// existing Ids must never be renumbered.
    /// </summary>
    [Id(8)]
    public string StatusMessage { get; set; } = string.Empty;

    [Id(1)]
    public int? ManagedProcessId { get; set; }

    [Id(2)]
    public DateTimeOffset? LastAttemptedAtUtc { get; set; }

    [Id(3)]
    public DateTimeOffset? LastStartedAtUtc { get; set; }

    [Id(4)]
    public DateTimeOffset? LastHealthyAtUtc { get; set; }

    [Id(5)]
    public string LastError { get; set; } = string.Empty;

    [Id(6)]
    public string BaseUrl { get; set; } = string.Empty;

    [Id(7)]
    public bool OwnsRuntime { get; set; }
}
