/*
 * A serializable settings value passed through Orleans, holding the switches, endpoint, key,
 * optional port and per-agent catalog flags.
 */
using Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.OmniRouteSettingsSnapshot")]
public sealed class OmniRouteSettingsSnapshot
{
    [Id(0)]
    public bool Enabled { get; set; }

    [Id(1)]
    public bool EnabledManagedStartup { get; set; }

    [Id(2)]
    public string ApiEndpoint { get; set; } = string.Empty;

    /// <summary>
    /// The default instance compares agent CLI ids ignoring case, but a dictionary assigned through
    /// the setter keeps whatever comparer it was built with.
    /// </summary>
    [Id(3)]
    public Dictionary<string, bool> UseModelCatalogByAgentCliId { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    [Id(4)]
    public DateTimeOffset? UpdatedAtUtc { get; set; }

    [Id(5)]
    public int? ManagedPort { get; set; }

    [Id(6)]
    public string ApiKey { get; set; } = string.Empty;
}
