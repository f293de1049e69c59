namespace CalsaBex.Application.Options;

/// <summary>
/// License validation options
/// </summary>
public class LicenseOptions
{
    public const string SectionName = "License";

    /// <summary>
    /// Steam DLC entitlement configuration
    /// </summary>
    public SteamDlcLicenseOptions SteamDlc { get; set; } = new();

    /// <summary>
    /// Base address of the licence server. Empty means no server is asked and the free tier applies.
    /// </summary>
    public string? ServerUrl { get; set; }

    /// <summary>
    /// Seconds to wait for the licence server before falling back to the free tier.
    /// </summary>
    public int RequestTimeoutSeconds { get; set; } = 10;

    /// <summary>
    /// No-op production override hook.
    /// </summary>
    public void ApplyProductionOverrides()
    {
    }
}

/// <summary>
/// Steam DLC entitlement options
/// </summary>
public class SteamDlcLicenseOptions
{
    /// <summary>
    /// The base edition is entitled by default. The annual add-on stays off until configuration
    /// sets HasAnnualDlcEntitlement, and it has no expiry unless AnnualDlcExpiresAtUtc is set.
    /// </summary>
    public bool HasBaseEntitlement { get; set; } = true;
    public string BaseEditionName { get; set; } = "standard";
    public bool HasAnnualDlcEntitlement { get; set; }
    public string AnnualDlcName { get; set; } = "annual-license";
    public string? AnnualDlcIdentifier { get; set; }
    public int AnnualDlcMaxConcurrentSessions { get; set; } = 10;
    public DateTime? AnnualDlcExpiresAtUtc { get; set; }
}
