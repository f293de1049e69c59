using Orleans;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Represents the request to check AI provider health
/// </summary>
[GenerateSerializer]
[Alias("CalsaBex.Orleans.HealthCheckRequest")]
public sealed class HealthCheckRequest
{
    /// <summary>
    /// Null leaves the model choice to whatever handles the health check.
    /// </summary>
    [Id(0)] public string? Model { get; set; }
}
