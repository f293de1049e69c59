using CalsaBex.Web.DoubaoVoice.SDK;

namespace CalsaBex.Web.DoubaoVoice.WebProxy.Models;

/// <summary>
/// The recognition settings a client sends in its config message (and the connection test takes):
/// the speech service credentials, the audio format of the PCM it streams, hotwords and the
/// project whose context applies.
/// </summary>
public class ClientConfigDto
{
    public string AppId { get; set; } = string.Empty;

    public string AccessToken { get; set; } = string.Empty;

    public string ResourceId { get; set; } = string.Empty;

    public int SampleRate { get; set; } = 16000;

    public int Channels { get; set; } = 1;

    public int BitsPerSample { get; set; } = 16;

    public bool EnablePunctuation { get; set; } = true;

    /// <summary>
    /// Manual hotwords, one a line.
    /// </summary>
    public string? ContextText { get; set; }

    public string? BoostingTableId { get; set; }

    public bool? CombineMode { get; set; }

    /// <summary>
    /// Seconds a recognition may run; the session default applies when null.
    /// </summary>
    public int? TimeoutSeconds { get; set; }

    public string? ProjectId { get; set; }

    /// <summary>
    /// Throws ArgumentException naming the first setting that cannot be used.
    /// </summary>
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(AppId))
            throw new ArgumentException("AppId is required.", nameof(AppId));
        if (string.IsNullOrWhiteSpace(AccessToken))
            throw new ArgumentException("AccessToken is required.", nameof(AccessToken));
        if (string.IsNullOrWhiteSpace(ResourceId))
            throw new ArgumentException("ResourceId is required.", nameof(ResourceId));
        if (SampleRate <= 0)
            throw new ArgumentException("SampleRate must be positive.", nameof(SampleRate));
        if (Channels <= 0)
            throw new ArgumentException("Channels must be positive.", nameof(Channels));
        if (BitsPerSample is not (8 or 16 or 24 or 32))
            throw new ArgumentException("BitsPerSample must be 8, 16, 24 or 32.", nameof(BitsPerSample));
        if (TimeoutSeconds is <= 0)
            throw new ArgumentException("TimeoutSeconds must be positive when set.", nameof(TimeoutSeconds));
    }

    public DoubaoVoiceConfig ToDoubaoVoiceConfig(Uri endpoint, int connectionTimeoutSeconds, int bufferSize) => new()
    {
        Endpoint = endpoint,
        AppId = AppId.Trim(),
        AccessToken = AccessToken.Trim(),
        ResourceId = ResourceId.Trim(),
        SampleRate = SampleRate,
        Channels = Channels,
        BitsPerSample = BitsPerSample,
        EnablePunctuation = EnablePunctuation,
        ContextText = ContextText,
        BoostingTableId = BoostingTableId,
        CombineMode = CombineMode,
        ConnectionTimeoutSeconds = connectionTimeoutSeconds,
        BufferSize = bufferSize
    };
}
