/*
 * Holds a Magpie service base URL, API key and the time they were updated.
 */
using System;
using Orleans;

namespace CalsaBex.Orleans;

[Alias("CalsaBex.Orleans.MagpieServiceSettingsSnapshot")]
public sealed class MagpieServiceSettingsSnapshot
{
    public string? BaseUrl { get; set; }

    public string? ApiKey { get; set; }

    public DateTimeOffset? UpdatedAtUtc { get; set; }
}
