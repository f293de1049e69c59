namespace CalsaBex.Application.Options;

/// <summary>
/// How QuavaZo power is split, bound from the "App:QuavazoAllocation" configuration section.
/// </summary>
public sealed class QuavazoAllocationOptions
{
    /// <summary>
    /// The share of hero-bound power that goes to the public pool, within [0, 1].
    /// </summary>
    public double HeroBoundPublicPoolRatio { get; set; }
}
