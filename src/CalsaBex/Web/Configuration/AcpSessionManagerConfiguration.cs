using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Web.Configuration;

/// <summary>
/// Configuration settings for the ACP Session Manager.
/// </summary>
public class AcpSessionManagerConfiguration
{
    /// <summary>
    /// Gets or sets the maximum number of concurrent sessions allowed.
    /// Default: 50.
    /// </summary>
    public int MaxSessions { get; set; } = 50;

    /// <summary>
    /// Gets or sets the default working directory for sessions.
    /// If not specified, sessions must provide their own working directory when joining.
    /// </summary>
    public string? DefaultWorkingDirectory { get; set; }
}
