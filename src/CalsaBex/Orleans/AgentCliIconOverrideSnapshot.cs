using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Stores a persistable snapshot of an AgentCli icon override state.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.AgentCliIconOverrideSnapshot")]
public sealed class AgentCliIconOverrideSnapshot
{
    /// <summary>
    /// Gets or sets the target avatar identifier.
    /// </summary>
    [Id(0)]
    public string AvatarId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the managed icon file name.
    /// </summary>
    [Id(1)]
    public string? FileName { get; set; }

    /// <summary>
    /// Gets or sets when the override record was last updated.
    /// </summary>
    [Id(2)]
    public DateTimeOffset UpdatedAtUtc { get; set; }
}
