using System;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Provides shared configuration values for the concurrency overclock campaign mechanic.
/// </summary>
public static class ConcurrencyOverclockConstants
{
    /// <summary>
    /// Gets the constant key for the campaign grain.
    /// </summary>
    public const string GrainKey = "concurrency-overclock";

    /// <summary>
    /// Gets the fixed increase applied to MaxConcurrentSessions when activated.
    /// </summary>
    public const int FixedBoostAmount = 3;

    /// <summary>
    /// Gets the active duration of an activation window.
    /// </summary>
    public static readonly TimeSpan ActiveDuration = TimeSpan.FromMinutes(15);

    /// <summary>
    /// Gets the cooldown duration after an activation window ends.
    /// </summary>
    public static readonly TimeSpan CooldownDuration = TimeSpan.FromHours(4);

    /// <summary>
    /// Gets the fixed rank threshold for turbo-engine continuity guidance.
    /// </summary>
    public const int TurboEngineGuidanceThreshold = 5;

    /// <summary>
    /// Gets the product key shown in turbo-engine continuity guidance.
    /// </summary>
    public const string TurboEngineGuidanceProductKey = "tallatia-plus";

    /// <summary>
    /// Gets the product type shown in turbo-engine continuity guidance.
    /// </summary>
    public const string TurboEngineGuidanceProductType = "bundle";
}
