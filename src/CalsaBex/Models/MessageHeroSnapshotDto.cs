using MessagePack;
using Orleans;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

/// <summary>
/// The hero that produced a message, as it was when the message was written: id, name, icon, the
/// executor it ran on, where the binding came from and the proposal stage it served.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Models.MessageHeroSnapshotDto")]
[MessagePackObject]
public sealed class MessageHeroSnapshotDto
{
    [Id(0)] [Key("heroId")] public string? HeroId { get; set; }
    [Id(1)] [Key("heroName")] public string? HeroName { get; set; }
    [Id(2)] [Key("heroIcon")] public string? HeroIcon { get; set; }
    [Id(3)] [Key("executorType")] public AIProviderType? ExecutorType { get; set; }
    [Id(4)] [Key("source")] public string? Source { get; set; }
    [Id(5)] [Key("stageKey")] public string? StageKey { get; set; }

    /// <summary>
    /// The trimmed hero id, or null when the snapshot names no hero.
    /// </summary>
    public string? GetEffectiveExecutorHeroId() =>
        string.IsNullOrWhiteSpace(HeroId) ? null : HeroId.Trim();
}
