namespace CalsaBex.Models;

/// <summary>
/// Server -> Client SignalR DTO for user token usage throughput updates.
/// </summary>
[MessagePack.MessagePackObject]
public class TokenThroughputUpdatedDto : SignalRDtoBase
{
    /// <summary>
    /// Total input tokens added in the current minute.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("inputTokensPerMinute")]
    public required int InputTokensPerMinute { get; set; }

    /// <summary>
    /// Regular/non-cache input tokens added in the current minute.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("regularInputTokensPerMinute")]
    public required int RegularInputTokensPerMinute { get; set; }

    /// <summary>
    /// Cache input tokens added in the current minute.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("cacheInputTokensPerMinute")]
    public required int CacheInputTokensPerMinute { get; set; }

    /// <summary>
    /// Output tokens added in the current minute.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("outputTokensPerMinute")]
    public required int OutputTokensPerMinute { get; set; }

    /// <summary>
    /// Lifetime input tokens in the server-owned user token usage aggregate.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("totalInputTokens")]
    public required long TotalInputTokens { get; set; }

    /// <summary>
    /// Lifetime regular/non-cache input tokens.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("totalRegularInputTokens")]
    public required long TotalRegularInputTokens { get; set; }

    /// <summary>
    /// Lifetime cache input tokens.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("totalCacheInputTokens")]
    public required long TotalCacheInputTokens { get; set; }

    /// <summary>
    /// Lifetime output tokens in the server-owned user token usage aggregate.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Required]
    [MessagePack.Key("totalOutputTokens")]
    public required long TotalOutputTokens { get; set; }

    /// <summary>
    /// Target is null by default, so the sender must choose the recipients.
    /// </summary>
    public TokenThroughputUpdatedDto()
    {
        Type = "token.throughput.updated.v1";
        Target = null;
    }

    /// <summary>
    /// Copies arguments one-to-one. Per-minute values are int and lifetime totals are long; no
    /// relation between them, such as input equalling regular plus cache, is checked here.
    /// </summary>
    public static TokenThroughputUpdatedDto Create(
        int inputTokensPerMinute,
        int regularInputTokensPerMinute,
        int cacheInputTokensPerMinute,
        int outputTokensPerMinute,
        long totalInputTokens,
        long totalRegularInputTokens,
        long totalCacheInputTokens,
        long totalOutputTokens)
    {
        // All required members are set, so the object initializer compiles.
        return new TokenThroughputUpdatedDto
        {
            InputTokensPerMinute = inputTokensPerMinute,
            RegularInputTokensPerMinute = regularInputTokensPerMinute,
            CacheInputTokensPerMinute = cacheInputTokensPerMinute,
            OutputTokensPerMinute = outputTokensPerMinute,
            TotalInputTokens = totalInputTokens,
            TotalRegularInputTokens = totalRegularInputTokens,
            TotalCacheInputTokens = totalCacheInputTokens,
            TotalOutputTokens = totalOutputTokens
        };
    }
}
