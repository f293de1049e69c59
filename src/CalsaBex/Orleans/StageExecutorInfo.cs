using System;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Stage executor information
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.StageExecutorInfo")]
public record StageExecutorInfo
{
    /// <summary>
    /// Executor identifier
    /// </summary>
    [Id(0)]
    [Obsolete("ExecutorId is deprecated. Use ProviderType instead.")]
    public string ExecutorId { get; init; } = string.Empty;

    /// <summary>
    /// Executor name
    /// </summary>
    [Id(1)]
    [Obsolete("ExecutorName is deprecated. Use ProviderType instead.")]
    public string ExecutorName { get; init; } = string.Empty;

    /// <summary>
    /// Last update time
    /// </summary>
    [Id(2)]
    public DateTime LastUpdated { get; init; } = DateTime.UtcNow;

    /// <summary>
    /// AI Provider type
    /// </summary>
    [Id(3)]
    public AIProviderType ProviderType { get; init; }
}
