/*
 * Holds the nested helper types used by this partial HeroAppService: a text normalizer, immutable
 * records pairing heroes with avatar, persona and soul data, a class for prompt scenario visuals,
 * and a small seeded pseudo-random generator. The records and classes only carry values; none of
 * them holds shared state apart from the randomizer's internal seed.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Memory;
using CalsaBex.Application.Contracts;
using CalsaBex.Dlc;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Models;
using CalsaBex.Orleans;
using CalsaBex.SignalR;
using TallaTia.Libs.Imaging;
using CalsaBex.ClaudeHelper;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application;

public partial class HeroAppService
    : ApplicationService,
      IHeroAppService
{
    /// <summary>
    /// Null, empty or whitespace-only input becomes null; anything else is trimmed, so "  Ada "
    /// yields "Ada".
    /// </summary>
    internal static string? NormalizeOptionalText(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    private sealed record PersistedHeroCustomAvatarState(
        HeroCustomAvatarDto? Avatar,
        bool UseCustomAvatar);

    private sealed record PlannedAvatarRotation(
        Hero Hero,
        string AvatarId);

    private sealed record WrittenAvatarRotation(
        Hero Hero,
        string? PreviousIcon,
        string? PreviousConfigurationJson);

    private sealed class BatchNameRandomizer
    {
        private uint _state;

        public BatchNameRandomizer(uint seed)
        {
            // A zero seed is replaced by 1, so seeds 0 and 1 produce the same sequence.
            _state = seed == 0 ? 1u : seed;
        }

        public int Next(int maxExclusive)
        {
            // For a bound of 1 or less, including zero or negative, this returns 0 without
            // advancing the state, so such calls do not shift later draws.
            if (maxExclusive <= 1)
            {
                return 0;
            }

            // Linear congruential step that wraps modulo 2^32; from state 1 the new state is
            // 1015568748, and Next(10) then returns 8.
            _state = unchecked((_state * 1664525u) + 1013904223u);
            return (int)(_state % (uint)maxExclusive);
        }
    }

    private sealed class ModelSyncCandidate
    {
        public ModelSyncCandidate(
            Hero hero,
            HeroConfigurationDto configuration,
            bool isSyncable)
        {
            Hero = hero;
            Configuration = configuration;
            IsSyncable = isSyncable;
        }

        public Hero Hero { get; }
        public HeroConfigurationDto Configuration { get; }
        public bool IsSyncable { get; }
    }

    private sealed record PersistedHeroPersonaSnapshot(
        HeroConfigurationDto Configuration,
        string? SoulPath,
        string? Soul,
        IReadOnlyCollection<string> ActiveFilePaths);

    private sealed class PromptScenarioVisual
    {
        public string? Icon { get; init; }
        public string? StageStyleKey { get; init; }
        public string? StageStyleLabel { get; init; }
        public string? ArtStyle { get; init; }
        public string? DisplayMode { get; init; }
        public PromptImageSummaryDto? ImageSummary { get; init; }
    }

    private sealed record ResolvedHeroSoulBinding(
        string SoulCatalogId,
        string SoulDisplayName,
        string SoulStyleType,
        string SoulSummary,
        string Soul);
}
