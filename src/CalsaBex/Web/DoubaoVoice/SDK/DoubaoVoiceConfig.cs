namespace CalsaBex.Web.DoubaoVoice.SDK;

/// <summary>
/// What a DoubaoVoiceClient needs for one recognition: the speech server's address and
/// credentials, the audio format and the hotword corpus sent in the configuration message.
/// </summary>
public sealed class DoubaoVoiceConfig
{
    public required Uri Endpoint { get; init; }

    public required string AppId { get; init; }

    public required string AccessToken { get; init; }

    public required string ResourceId { get; init; }

    public string ConnectId { get; init; } = Guid.NewGuid().ToString("N");

    public int SampleRate { get; init; } = 16000;

    public int Channels { get; init; } = 1;

    public int BitsPerSample { get; init; } = 16;

    public bool EnablePunctuation { get; init; } = true;

    public string? ContextText { get; init; }

    public string? BoostingTableId { get; init; }

    public bool? CombineMode { get; init; }

    public int ConnectionTimeoutSeconds { get; init; } = 10;

    public int BufferSize { get; init; } = 8192;
}
