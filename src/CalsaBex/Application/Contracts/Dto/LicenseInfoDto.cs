namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The licence state that the session limit is computed from.
/// </summary>
public class LicenseInfoDto
{
    public bool HasValidLicense { get; set; }

    /// <summary>
    /// Sessions that may run at the same time: the licence's limit, else the free-tier limit.
    /// </summary>
    public int MaxConcurrentSessions { get; set; }

    /// <summary>
    /// "license" when the licence server granted the limit; "baseline" for the free tier; "fallback"
    /// when the licence server could not be asked.
    /// </summary>
    public string? EffectiveConcurrencySource { get; set; }

    public Dictionary<string, string?> EffectiveConcurrencyMetadata { get; set; } = new();
}
