/*
 * Holds feedback settings: an optional link and an on/off flag that is kept as text and defaults
 * to "true".
 */
using System.ComponentModel;

namespace CalsaBex.Web.Configuration;

public class FeedbackConfiguration
{
    [Description("Link to feedback. Or empty if not needed")]
    public string Link { get; set; }
    [Description("Indicates FeedUpBackend feature is enabled")]
    public string Enabled { get; set; } = "true";
}
