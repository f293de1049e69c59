/*
 * Immutable result of chat-session creation, serialized by Orleans through the numeric Id on each
 * property.
 */
using System.Text.Json.Serialization;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Silo-local result for chat-session creation.
/// </summary>
[GenerateSerializer, Alias("CalsaBex.Orleans.ChatSessionCreateResult")]
public record ChatSessionCreateResult
{
    [Id(0)] public required SessionCreationResult Session { get; init; }
    /// <summary>
    /// This may be null, unlike the required Session.
    /// </summary>
    [Id(1)] public AIProviderType? ChatExecutorType { get; init; }
    [Id(2)] public ChatHeroSummaryDto? ChatHero { get; init; }
}
