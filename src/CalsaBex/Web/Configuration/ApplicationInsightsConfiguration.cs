namespace CalsaBex.Web.Configuration;

/// <summary>
/// Application Insights configuration settings.
/// Provides telemetry collection configuration for the PCode application.
/// </summary>
public class ApplicationInsightsConfiguration
{
    /// <summary>
    /// Gets or sets the Application Insights connection string.
    /// </summary>
    public string? ConnectionString { get; set; }

    /// <summary>
    /// Gets or sets whether Application Insights is enabled.
    /// When false, telemetry will not be collected or sent to Application Insights.
    /// </summary>
    public bool Enable { get; set; } = true;
}
