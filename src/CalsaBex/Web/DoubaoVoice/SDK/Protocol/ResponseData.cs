namespace CalsaBex.Web.DoubaoVoice.SDK.Protocol;

/// <summary>
/// Server response payload structure
/// </summary>
public class RecognitionResultInfo
{
    /// <summary>
    /// Recognized text result
    /// </summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// Alternative recognition results
    /// </summary>
    public List<UtteranceInfo>? Utterances { get; set; }
}

/// <summary>
/// Individual utterance information
/// </summary>
public class UtteranceInfo
{
    /// <summary>
    /// Utterance text
    /// </summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// Whether the utterance is final
    /// </summary>
    public bool Definite { get; set; }

    /// <summary>
    /// Start time offset in milliseconds
    /// </summary>
    public int StartTime { get; set; }

    /// <summary>
    /// End time offset in milliseconds
    /// </summary>
    public int EndTime { get; set; }

    /// <summary>
    /// Words that make up the utterance
    /// </summary>
    public List<WordInfo>? Words { get; set; }
}

/// <summary>
/// Individual word information
/// </summary>
public class WordInfo
{
    /// <summary>
    /// Word text
    /// </summary>
    public string Text { get; set; } = string.Empty;

    /// <summary>
    /// Start time offset in milliseconds
    /// </summary>
    public int StartTime { get; set; }

    /// <summary>
    /// End time offset in milliseconds
    /// </summary>
    public int EndTime { get; set; }
}

/// <summary>
/// Audio information from the server
/// </summary>
public class AudioInfo
{
    /// <summary>
    /// Duration of the processed audio in milliseconds
    /// </summary>
    public int Duration { get; set; }
}
