/*
 * Defines the random-event polarity and rarity enums, each with a lowercase wire-name mapping. It
 * also defines an event definition that checks its own key, weight and modifier range, and an
 * outcome that carries the chosen event's descriptive fields plus experience and reward figures.
 * Definition and outcome are Orleans-serialized, so each field is matched by its `[Id]` number
 * rather than by where it is declared.
 */
using System;
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using Orleans;

namespace CalsaBex.DomainServices;

public enum HeroRandomEventPolarity
{
    Positive,
    Negative,
    Swing,
}

public static class HeroRandomEventPolarityExtensions
{
    /// <summary>
    /// Maps each of the three members to its lowercase name; any other value, such as an integer
    /// cast to the enum, throws ArgumentOutOfRangeException.
    /// </summary>
    public static string ToWireName(this HeroRandomEventPolarity polarity)
    {
        return polarity switch
        {
            HeroRandomEventPolarity.Positive => "positive",
            HeroRandomEventPolarity.Negative => "negative",
            HeroRandomEventPolarity.Swing => "swing",
            _ => throw new ArgumentOutOfRangeException(nameof(polarity), polarity, null),
        };
    }
}

public enum HeroRandomEventRarity
{
    Common,
    Uncommon,
    Rare,
    Epic,
}

public static class HeroRandomEventRarityExtensions
{
    /// <summary>
    /// Same pattern as the polarity mapping: four named members map to lowercase strings, and
    /// anything else throws.
    /// </summary>
    public static string ToWireName(this HeroRandomEventRarity rarity)
    {
        return rarity switch
        {
            HeroRandomEventRarity.Common => "common",
            HeroRandomEventRarity.Uncommon => "uncommon",
            HeroRandomEventRarity.Rare => "rare",
            HeroRandomEventRarity.Epic => "epic",
            _ => throw new ArgumentOutOfRangeException(nameof(rarity), rarity, null),
        };
    }
}

[GenerateSerializer]
public sealed class HeroRandomEventDefinition
{
    /// <summary>
    /// Validate applies this cap to the absolute value of both bounds, so a valid range always lies
    /// within -20..20.
    /// </summary>
    public const long MaximumModifierMagnitudeM = 20;

    [Id(0)]
    public required string EventKey { get; init; }

    [Id(1)]
    public required string TitleKey { get; init; }

    [Id(2)]
    public required string DescriptionKey { get; init; }

    [Id(5)]
    public HeroRandomEventPolarity Polarity { get; init; }

    [Id(6)]
    public HeroRandomEventRarity Rarity { get; init; }

    [Id(7)]
    public int Weight { get; init; }

    /// <summary>
    /// Defaults to true when an initializer omits it; it carries Id 10 although it is declared
    /// before Ids 8 and 9.
    /// </summary>
    [Id(10)]
    public bool IsActive { get; init; } = true;

    [Id(8)]
    public long MinimumModifierM { get; init; }

    [Id(9)]
    public long MaximumModifierM { get; init; }

    /// <summary>
    /// Checks run in order and the first failure throws. For example, Min 3 and Max 2 fail the
    /// ordering check, while Min -5 and Max 25 pass ordering but fail the cap because |25| &gt; 20.
    /// </summary>
    public void Validate()
    {
        if (string.IsNullOrWhiteSpace(EventKey))
        {
            throw new InvalidOperationException("Random event key is required.");
        }

        // Zero is rejected as well as negative values.
        if (Weight <= 0)
        {
            throw new InvalidOperationException($"Random event '{EventKey}' must have a positive weight.");
        }

        if (MinimumModifierM > MaximumModifierM)
        {
            throw new InvalidOperationException(
                $"Random event '{EventKey}' has an invalid modifier range {MinimumModifierM}..{MaximumModifierM}.");
        }

        if (Math.Abs(MinimumModifierM) > MaximumModifierMagnitudeM
            || Math.Abs(MaximumModifierM) > MaximumModifierMagnitudeM)
        {
            throw new InvalidOperationException(
                $"Random event '{EventKey}' exceeds the {MaximumModifierMagnitudeM}M modifier cap.");
        }
    }
}

[GenerateSerializer]
public sealed class HeroRandomEventOutcome
{
    [Id(0)]
    public required string EventKey { get; init; }

    [Id(1)]
    public required string TitleKey { get; init; }

    [Id(2)]
    public required string DescriptionKey { get; init; }

    [Id(5)]
    public HeroRandomEventPolarity Polarity { get; init; }

    [Id(6)]
    public HeroRandomEventRarity Rarity { get; init; }

    [Id(7)]
    public int Weight { get; init; }

    [Id(8)]
    public long SignedExperienceDelta { get; init; }

    [Id(9)]
    public long BaseReward { get; init; }

    [Id(10)]
    public long FinalGrantedReward { get; init; }

    /// <summary>
    /// Not required and has no initializer, so it is null unless set.
    /// </summary>
    [Id(11)]
    public string ResolverVersion { get; init; }
}
