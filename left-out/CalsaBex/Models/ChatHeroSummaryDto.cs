using Orleans;
using CalsaBex.Models;
using Vogen;

namespace CalsaBex.Models;

/// <summary>
/// Display projection of a hero for the toolbar selector — combines the
/// Hero template with its resolved Adventurer (or AgentCli when set) so the
/// frontend can render label + icon + description in one row.
/// </summary>
[GenerateSerializer]
public class ChatHeroSummaryDto
{
    /// <summary>
    /// The [Id] numbers identify each field on the Orleans wire, so keep them fixed and give new
    /// members the next unused number. Renumbering or reusing one breaks reading data written by
    /// another build. HeroId and Name default to empty rather than null.
    /// </summary>
    [Id(0)] public string HeroId { get; set; } = string.Empty;
    [Id(1)] public string Name { get; set; } = string.Empty;
    [Id(2)] public string? Description { get; set; }
    [Id(3)] public string? Icon { get; set; }

    /// <summary>Resolved AI provider type (e.g. ClaudeCode, OpenAi, AgentCli).</summary>
    [Id(4)] public AIProviderType ExecutorType { get; set; }

    /// <summary>Set only when the adventurer's ExecutorType is AgentCli — points at the AgentCli row.</summary>
    [Id(5)] public string? AgentCliId { get; set; }
    [Id(6)] public string? AgentCliName { get; set; }
    [Id(7)] public string? AgentCliIcon { get; set; }

    /// <summary>For API providers — the configured AIModel's id ("provider:model").</summary>
    [Id(8)] public string? ModelId { get; set; }

    /// <summary>Model name shown in the picker label (truncated client-side for long names).</summary>
    [Id(9)] public string? ModelName { get; set; }
    [Id(10)] public string? ModelIcon { get; set; }

    /// <summary>For AgentCli heroes the second line shows the agent's default model name when the adventurer didn't pin one.</summary>
    [Id(11)] public string? SecondaryModelLabel { get; set; }
}
