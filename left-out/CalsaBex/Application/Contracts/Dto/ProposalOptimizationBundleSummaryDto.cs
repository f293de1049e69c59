using System;
using System.Collections.Generic;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Orleans serializes members by their [Id] numbers, not by name, so an existing Id must never be
/// renumbered or reused; ids 6 and 7 are unused here and stay free.
/// </summary>
[GenerateSerializer]
public class ProposalOptimizationBundleSummaryDto
{
    [Id(0)]
    public string RequestFingerprint { get; set; } = string.Empty;

    [Id(1)]
    public DateTime GeneratedAtUtc { get; set; }

    /// <summary>
    /// Defaults to "seed" rather than empty, so a bundle that never had its source set still
    /// reports one.
    /// </summary>
    [Id(2)]
    public string Source { get; set; } = "seed";

    [Id(3)]
    public string AppliedTitle { get; set; } = string.Empty;

    [Id(4)]
    public string AppliedProposalName { get; set; } = string.Empty;

    [Id(5)]
    public bool ProposalDraftAvailable { get; set; }

    /// <summary>
    /// Компактный статус доступности scenario packs/overlay (present/partial/missing).
    /// </summary>
    [Id(8)]
    public string ScenarioSettingsStatus { get; set; } = "missing";

    [Id(9)]
    public string AppliedTitleMode { get; set; } = string.Empty;

    [Id(10)]
    public bool IsValid { get; set; }

    /// <summary>
    /// Initialised to an empty list, so readers can enumerate it without a null check.
    /// </summary>
    [Id(11)]
    public List<ProposalOptimizationDiagnosticDto> Diagnostics { get; set; } = new();

    [Id(12)]
    public string? OptimizedTitleCandidate { get; set; }

    [Id(13)]
    public string? ProposalDraftPreview { get; set; }

    [Id(14)]
    public string? ArtifactPath { get; set; }

    [Id(15)]
    public string? CorrelationId { get; set; }

    /// <summary>
    /// Id исполнителя (hero/cession) который реально сгенерировал bundle.
    /// UI может использовать это поле как authoritative identity executor-а.
    /// </summary>
    [Id(16)]
    public string? ResolvedHeroId { get; set; }

    /// <summary>
    /// Человекочитаемое имя исполнителя (hero/cession) если известно.
    /// </summary>
    [Id(17)]
    public string? ResolvedHeroName { get; set; }

    /// <summary>
    /// Иконка исполнителя (emoji или KnownIcon name) если известна.
    /// </summary>
    [Id(18)]
    public string? ResolvedHeroIcon { get; set; }

    /// <summary>
    /// Тип исполнителя (Cession/LocalMachine/CloudApi).
    /// </summary>
    [Id(19)]
    public AIProviderType? ResolvedHeroExecutorType { get; set; }

    /// <summary>
    /// Источник выбора исполнителя:
    /// RequestedHeroId / NamedCessionPolicy / NamedCessionFallback / DefaultCessionPolicy /
    /// NearbyLocalHero / FallbackMock.
    /// </summary>
    [Id(20)]
    public string? HeroSelectionSource { get; set; }

    /// <summary>
    /// Ключ stage, по которому проходила маршрутизация исполнителя.
    /// </summary>
    [Id(21)]
    public string? HeroRoutingStageKey { get; set; }

    /// <summary>
    /// Script key, по которому проходила маршрутизация исполнителя.
    /// </summary>
    [Id(22)]
    public string? HeroRoutingScriptKey { get; set; }

    /// <summary>
    /// Идентификатор cession-вызова, породивший текущий bundle.
    /// </summary>
    [Id(23)]
    public string? OptimizationCessionId { get; set; }
}
