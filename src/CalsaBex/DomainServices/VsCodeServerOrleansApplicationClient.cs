using Microsoft.Extensions.Logging;

namespace CalsaBex.DomainServices;

/// <summary>
/// Snapshot of a managed child <c>code-server</c> instance known to the AppHost manager.
/// </summary>
/// <param name="InstanceId">Resource-scoped instance identifier.</param>
/// <param name="Ownership"><c>ManagedInstance</c> or <c>AttachedExternal</c>.</param>
/// <param name="Status">Current lifecycle status.</param>
/// <param name="Target">VS Code-black launch target.</param>
/// <param name="Host">Bind host.</param>
/// <param name="Port">Owned TCP port.</param>
/// <param name="StartedAtUtc">Start time.</param>
/// <param name="LastActivityAtUtc">Last activity heartbeat.</param>
/// <param name="ExpiresAtUtc">Idle expiration time.</param>
public sealed record CodeServerInstanceSnapshot(
    string InstanceId,
    string Ownership,
    string Status,
    CodeServerLaunchTarget Target,
    string Host,
    int Port,
    DateTimeOffset? StartedAtUtc,
    DateTimeOffset? LastActivityAtUtc,
    DateTimeOffset? ExpiresAtUtc);

/// <summary>
/// In-memory state for a managed child <c>code-server</c> instance.
/// </summary>
public sealed class CodeServerInstanceEntry
{
    /// <summary>
    /// Gets the resource-scoped instance identifier.
    /// </summary>
    public required string InstanceId { get; init; }

    /// <summary>
    /// Gets the VS Code-black launch target bound at startup.
    /// </summary>
    public required CodeServerLaunchTarget Target { get; init; }

    /// <summary>
    /// Gets the host this instance binds on.
    /// </summary>
    public required string Host { get; init; }

    /// <summary>
    /// Gets the TCP port this instance owns.
    /// </summary>
    public required int Port { get; init; }

    /// <summary>
    /// Gets the lifecycle status: <c>running</c>, <c>stopping</c>, <c>stopped</c>, <c>failed</c>, or <c>orphaned</c>.
    /// </summary>
    public string Status { get; set; } = "running";

    /// <summary>
    /// Gets when the instance started.
    /// </summary>
    public DateTimeOffset StartedAtUtc { get; init; }

    /// <summary>
    /// Gets or sets the last activity heartbeat.
    /// </summary>
    public DateTimeOffset LastActivityAtUtc { get; set; }

    /// <summary>
    /// Gets or sets the idle expiration time.
    /// </summary>
    public DateTimeOffset ExpiresAtUtc { get; set; }

    /// <summary>
    /// Gets or sets when the instance stopped.
    /// </summary>
    public DateTimeOffset? StoppedAtUtc { get; set; }
}
