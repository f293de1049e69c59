namespace TallaTia.Libs.Skills.OnlineApi;

/// <summary>Where the online skill gallery lives (bound from the TallaTia:Skills:OnlineApi settings).</summary>
public sealed class SkillsOnlineApiOptions
{
    /// <summary>The absolute base address of the gallery host, e.g. "https://gallery.example/".</summary>
    public string? BaseAddress { get; set; }

    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
}
