namespace CalsaBex.Orleans;

/// <summary>
/// Options bound from "Orleans:StartupWarmup" for <see cref="SiloGrainWarmupStartupTask"/>.
/// Configured values are kept as given; the Effective* properties hold them clamped to the
/// supported bounds (1-16 concurrent calls, 1-50 recent sessions).
/// </summary>
internal sealed class SiloGrainWarmupOptions
{
    internal const int MinConcurrency = 1;
    internal const int MaxConcurrencyLimit = 16;
    internal const int MinRecentSessionLimit = 1;
    internal const int RecentSessionHardMax = 50;

    public bool Enabled { get; set; } = true;

    public int MaxConcurrency { get; set; } = 4;

    public int RecentSessionLimit { get; set; } = 20;

    public SiloGrainWarmupGroupOptions Groups { get; set; } = new();

    public int EffectiveMaxConcurrency => Math.Clamp(MaxConcurrency, MinConcurrency, MaxConcurrencyLimit);

    public int EffectiveRecentSessionLimit => Math.Clamp(RecentSessionLimit, MinRecentSessionLimit, RecentSessionHardMax);
}

/// <summary>
/// Switches for each warmup group; a group left unset runs.
/// </summary>
internal sealed class SiloGrainWarmupGroupOptions
{
    public bool SessionActivityAggregate { get; set; } = true;

    public bool TipsCache { get; set; } = true;

    public bool LongLivedSingletons { get; set; } = true;

    public bool SessionManagers { get; set; } = true;

    public bool RecentSessions { get; set; } = true;
}
