namespace CalsaBex.ClaudeHelper.AI.Configuration;

/// <summary>
/// Aliyun CLI Helper configuration options
/// </summary>
public class AliyunOptions
{
    /// <summary>
    /// Gets or sets the API key for Aliyun
    /// </summary>
    public string ApiKey { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the default model to use
    /// </summary>
    public string? Model { get; set; }

    /// <summary>
    /// Gets or sets the model mapping configuration
    /// </summary>
    public Dictionary<string, string> ModelMapping { get; set; } = new(StringComparer.OrdinalIgnoreCase)
    {
        ["haiku"] = "qwen3-coder-plus",
        ["sonnet"] = "glm-4.7",
        ["opus"] = "qwen3-coder-next"
    };

    /// <summary>
    /// Gets or sets the API endpoint for model enumeration.
    /// Preferred source for /modellist.
    /// </summary>
    public string ApiEndpoint { get; set; } = "https://coding.dashscope.aliyuncs.com/apps/anthropic";

    /// <summary>
    /// Gets or sets the request timeout in seconds
    /// </summary>
    public int TimeoutSeconds { get; set; } = 120;

    /// <summary>
    /// Gets or sets the maximum number of retries for failed requests
    /// </summary>
    public int MaxRetries { get; set; } = 3;
}
