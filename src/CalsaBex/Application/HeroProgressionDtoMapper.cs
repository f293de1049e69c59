/*
 * Builds hero progression summaries and copies them onto the various hero DTOs. A hero or snapshot
 * whose total experience, level-start experience and next-level experience are all zero, at level
 * 1 or below, counts as having no stored progression. It gets a summary calculated from zero
 * experience on a curve anchor instead. Otherwise the stored values go to
 * HeroProgressionCalculator.ResolvePersistedSummary. Each ApplyTo overload copies the six shared
 * progression fields. The MVP overload reads from an already filled battle report hero DTO, so
 * that DTO must be populated first.
 */
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.DomainServices;

namespace CalsaBex.Application;

/// <summary>
/// 英雄升级曲线到对外英雄 DTO 的统一映射入口。
/// </summary>
internal static class HeroProgressionDtoMapper
{
    public static HeroProgressionSummary ResolveSummary(Hero hero, long? curveAnchorXp = null)
    {
        ArgumentNullException.ThrowIfNull(hero);

        // All four checks must hold for the default path: total 0, level 1 and both thresholds 0
        // give the default summary, while total 0 at level 2 still uses the stored values.
        return hero.TotalExperience == 0
            && hero.CurrentLevel <= 1
            && hero.CurrentLevelStartExperience == 0
            && hero.NextLevelExperience == 0
            ? ResolveDefaultSummary(curveAnchorXp)
            : HeroProgressionCalculator.ResolvePersistedSummary(
                hero.TotalExperience,
                hero.CurrentLevel,
                hero.CurrentLevelStartExperience,
                hero.NextLevelExperience);
    }

    /// <summary>
    /// Applies the same zero-state rule as the Hero overload; the two conditions must be changed
    /// together or heroes and snapshots will report different progress.
    /// </summary>
    public static HeroProgressionSummary ResolveSummary(HeroProgressionSnapshot snapshot, long? curveAnchorXp = null)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        return snapshot.TotalExperience == 0
            && snapshot.CurrentLevel <= 1
            && snapshot.CurrentLevelStartExperience == 0
            && snapshot.NextLevelExperience == 0
            ? ResolveDefaultSummary(curveAnchorXp)
            : HeroProgressionCalculator.ResolvePersistedSummary(
                snapshot.TotalExperience,
                snapshot.CurrentLevel,
                snapshot.CurrentLevelStartExperience,
                snapshot.NextLevelExperience);
    }

    /// <summary>
    /// When no anchor is passed, 146000 is used as the curve anchor; the result depends only on
    /// that anchor since experience is fixed at 0.
    /// </summary>
    public static HeroProgressionSummary ResolveDefaultSummary(long? curveAnchorXp = null)
    {
        return HeroProgressionCalculator.ResolveSummary(
            totalExperience: 0,
            curveAnchorXp: curveAnchorXp ?? 146000L);
    }

    /// <summary>
    /// Besides the six summary fields, the last experience gain and its time come from the hero
    /// entity, not from the summary.
    /// </summary>
    public static void ApplyTo(HeroDto dto, HeroProgressionSummary summary, Hero hero)
    {
        ArgumentNullException.ThrowIfNull(dto);
        ArgumentNullException.ThrowIfNull(summary);
        ArgumentNullException.ThrowIfNull(hero);

        dto.CurrentLevel = summary.CurrentLevel;
        dto.TotalExperience = summary.TotalExperience;
        dto.CurrentLevelStartExperience = summary.CurrentLevelStartExperience;
        dto.NextLevelExperience = summary.NextLevelExperience;
        dto.ExperienceProgressPercent = summary.ExperienceProgressPercent;
        dto.RemainingExperienceToNextLevel = summary.RemainingExperienceToNextLevel;
        dto.LastExperienceGain = hero.LastExperienceGain;
        dto.LastExperienceGainAtUtc = hero.LastExperienceGainAtUtc;
    }

    /// <summary>
    /// Copies only the six summary fields; this DTO gets no last-gain data.
    /// </summary>
    public static void ApplyTo(HeroDungeonSelectableHeroDto dto, HeroProgressionSummary summary)
    {
        ArgumentNullException.ThrowIfNull(dto);
        ArgumentNullException.ThrowIfNull(summary);

        dto.CurrentLevel = summary.CurrentLevel;
        dto.TotalExperience = summary.TotalExperience;
        dto.CurrentLevelStartExperience = summary.CurrentLevelStartExperience;
        dto.NextLevelExperience = summary.NextLevelExperience;
        dto.ExperienceProgressPercent = summary.ExperienceProgressPercent;
        dto.RemainingExperienceToNextLevel = summary.RemainingExperienceToNextLevel;
    }

    public static void ApplyTo(HeroDungeonMemberDto dto, HeroProgressionSummary summary)
    {
        ArgumentNullException.ThrowIfNull(dto);
        ArgumentNullException.ThrowIfNull(summary);

        dto.CurrentLevel = summary.CurrentLevel;
        dto.TotalExperience = summary.TotalExperience;
        dto.CurrentLevelStartExperience = summary.CurrentLevelStartExperience;
        dto.NextLevelExperience = summary.NextLevelExperience;
        dto.ExperienceProgressPercent = summary.ExperienceProgressPercent;
        dto.RemainingExperienceToNextLevel = summary.RemainingExperienceToNextLevel;
    }

    /// <summary>
    /// Fills the battle report hero DTO that the MVP overload later reads from.
    /// </summary>
    public static void ApplyTo(HeroBattleReportHeroDto dto, HeroProgressionSummary summary)
    {
        ArgumentNullException.ThrowIfNull(dto);
        ArgumentNullException.ThrowIfNull(summary);

        dto.CurrentLevel = summary.CurrentLevel;
        dto.TotalExperience = summary.TotalExperience;
        dto.CurrentLevelStartExperience = summary.CurrentLevelStartExperience;
        dto.NextLevelExperience = summary.NextLevelExperience;
        dto.ExperienceProgressPercent = summary.ExperienceProgressPercent;
        dto.RemainingExperienceToNextLevel = summary.RemainingExperienceToNextLevel;
    }

    /// <summary>
    /// Copies from the hero DTO rather than from a summary, including the today-specific gain,
    /// level-up and previous-level fields. If heroDto has not been filled yet, the MVP receives its
    /// default values.
    /// </summary>
    public static void ApplyTo(HeroBattleReportMvpDto dto, HeroBattleReportHeroDto heroDto)
    {
        ArgumentNullException.ThrowIfNull(dto);
        ArgumentNullException.ThrowIfNull(heroDto);

        dto.CurrentLevel = heroDto.CurrentLevel;
        dto.TotalExperience = heroDto.TotalExperience;
        dto.CurrentLevelStartExperience = heroDto.CurrentLevelStartExperience;
        dto.NextLevelExperience = heroDto.NextLevelExperience;
        dto.ExperienceProgressPercent = heroDto.ExperienceProgressPercent;
        dto.RemainingExperienceToNextLevel = heroDto.RemainingExperienceToNextLevel;
        dto.ExperienceGainedToday = heroDto.ExperienceGainedToday;
        dto.DidLevelUpToday = heroDto.DidLevelUpToday;
        dto.LevelsGainedToday = heroDto.LevelsGainedToday;
        dto.PreviousLevel = heroDto.PreviousLevel;
    }
}
