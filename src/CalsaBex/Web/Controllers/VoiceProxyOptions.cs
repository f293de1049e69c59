namespace CalsaBex.Web.Controllers;

/// <summary>
/// Settings of the voice proxies (section "VoiceProxy"): the speech server's WebSocket address,
/// the upstream connect timeout and the relay buffer size.
/// </summary>
public class VoiceProxyOptions
{
    public const string SectionName = "VoiceProxy";

    public string DoubaoEndpoint { get; set; } = string.Empty;

    public int ConnectionTimeoutSeconds { get; set; } = 10;

    public int BufferSize { get; set; } = 8192;
}
