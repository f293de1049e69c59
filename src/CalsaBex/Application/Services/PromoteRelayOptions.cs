namespace CalsaBex.Application.Services;

/// <summary>
/// Settings of the promote relay, bound from the "Promote" section. Without a valid http or https
/// IndexBaseUrl the relay is off and serves no promotes.
/// </summary>
public class PromoteRelayOptions
{
    public string? IndexBaseUrl { get; set; }

    public int RefreshIntervalMinutes { get; set; } = 60;

    public int FailureRetryMinutes { get; set; } = 5;

    public int RequestTimeoutSeconds { get; set; } = 10;

    public long MaxImageBytes { get; set; } = 5 * 1024 * 1024;
}

/// <summary>
/// A cached promote image to serve: its file, content type and the validators for conditional
/// requests.
/// </summary>
public sealed record PromoteImageFile(string Path, string ContentType, string ETag, DateTimeOffset LastModifiedUtc);
