using TallaTia.Libs.Providers.Copilot;

namespace CalsaBex.ClaudeHelper.AI.Configuration;

/// <summary>
/// Describes a requested Fusion tier while preserving an explicit caller-level unset intent.
/// </summary>
public sealed record CopilotFusionTierIntent
{
    /// <summary>
    /// Unset intent used when the runtime should inherit lower-level policy selection.
    /// </summary>
    public static CopilotFusionTierIntent Unset { get; } = new(null, isExplicitlyUnset: true);

    /// <summary>
    /// Private so every instance comes from Unset or ForTier, keeping Tier null exactly when
    /// IsExplicitlyUnset is true; ToWireValue relies on that pairing.
    /// </summary>
    private CopilotFusionTierIntent(CopilotFusionTier? tier, bool isExplicitlyUnset)
    {
        Tier = tier;
        IsExplicitlyUnset = isExplicitlyUnset;
    }

    /// <summary>
    /// Gets the selected Fusion tier when one is explicitly configured.
    /// </summary>
    public CopilotFusionTier? Tier { get; }

    /// <summary>
    /// Gets a value indicating whether the caller explicitly requested unset inheritance.
    /// </summary>
    public bool IsExplicitlyUnset { get; }

    /// <summary>
    /// Creates an explicit Fusion tier intent.
    /// </summary>
    /// <param name="tier">The selected tier.</param>
    public static CopilotFusionTierIntent ForTier(CopilotFusionTier tier)
    {
        // Enum casts accept any underlying integer, so an undefined number would otherwise become
        // an intent that cannot be written back out.
        if (!Enum.IsDefined(tier))
        {
            throw new ArgumentOutOfRangeException(nameof(tier), tier, "Fusion tier must be a defined value.");
        }

        return new CopilotFusionTierIntent(tier, isExplicitlyUnset: false);
    }

    /// <summary>
    /// Parses a public wire value into structured intent.
    /// </summary>
    /// <param name="value">The wire value.</param>
    /// <param name="intent">The parsed intent.</param>
    public static bool TryParseWireValue(string? value, out CopilotFusionTierIntent? intent)
    {
        // Checked first and case-sensitively, so only the exact lowercase text means inheritance;
        // "Unset" or "UNSET" falls through to the tier parser.
        if (string.Equals(value, "unset", StringComparison.Ordinal))
        {
            intent = Unset;
            return true;
        }

        if (CopilotFusionTierJsonConverter.TryParseWireValue(value, out var tier))
        {
            intent = ForTier(tier);
            return true;
        }

        // Null and unrecognised text both land here with a null intent and false, never an
        // exception.
        intent = null;
        return false;
    }

    /// <summary>
    /// Converts this intent into its public wire value.
    /// </summary>
    public string ToWireValue()
    {
        if (IsExplicitlyUnset)
        {
            return "unset";
        }

        // Reachable only if the constructor pairing is broken, since ForTier always sets a tier.
        var tier = Tier ??
                   throw new InvalidOperationException("Fusion tier intent has no value.");

        return CopilotFusionTierJsonConverter.ToWireValue(tier);
    }
}
