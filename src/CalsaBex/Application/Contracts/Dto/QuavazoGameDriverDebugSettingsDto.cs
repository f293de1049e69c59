/*
 * Holds probe-interval debug settings, a default, an optional configured value, the effective
 * value, an acknowledgement window and an allowed range, with no checks that they agree.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

public sealed class QuavazoGameDriverDebugSettingsDto
{
    public bool Enabled { get; set; }
    public int DefaultProbeIntervalSeconds { get; set; }
    public int? ConfiguredProbeIntervalSeconds { get; set; }
    public int EffectiveProbeIntervalSeconds { get; set; }
    public int AckWindowSeconds { get; set; }
    public int MinimumAllowedProbeIntervalSeconds { get; set; }
    public int MaximumAllowedProbeIntervalSeconds { get; set; }
    public DateTime? UpdatedAtUtc { get; set; }
}
