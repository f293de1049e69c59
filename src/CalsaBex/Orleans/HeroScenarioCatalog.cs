/*
 * Defines the canonical script keys and group names for hero scenarios and the helpers that bring
 * free-form keys into that form. Keys and groups are trimmed and lowercased, and the legacy
 * "autotask" spelling is rewritten to "hagitask", so later comparisons can be ordinal. Prompt
 * scenarios become keys of the form "prompt.<scenario>". ResolveCalreroTaskScriptKey chooses a key
 * either from an explicit request or from the scenario part of a prompt id.
 */
namespace CalsaBex.Orleans;

public static class HeroScenarioCatalog
{
    public const string ProposalGenerate = "proposal.generate";
    public const string ProposalExecute = "proposal.execute";
    public const string ProposalArchive = "proposal.archive";
    public const string CalreroTaskAutoComposeCommit = "hagitask.auto-compose-commit";
    public const string CalreroTaskResearchInvestigation = "hagitask.research-investigation";
    public const string CalreroTaskLast30days = "hagitask.last30days";
    public const string CalreroTaskBackendPreset = "hagitask.backend-preset";
    public const string FallbackEmergencyTeam = "fallback.emergency-team";
    public const string ProposalGroup = "proposal";
    public const string CalreroTaskGroup = "hagitask";
    public const string PromptGroup = "prompt";
    public const string FallbackGroup = "fallback";
    /// <summary>
    /// The legacy and current prefixes are lowercase because they are matched only against already
    /// normalized keys.
    /// </summary>
    private const string LegacyCalreroTaskScriptKeyPrefix = "autotask.";
    private const string CalreroTaskScriptKeyPrefix = "hagitask.";
    private const string LegacyCalreroTaskGroup = "autotask";

    /// <summary>
    /// Stage enum values without a case here throw instead of falling back to a default key.
    /// </summary>
    public static string GetStageScriptKey(ProposalStageExecutorKey stageKey)
    {
        return stageKey switch
        {
            ProposalStageExecutorKey.Generate => ProposalGenerate,
            ProposalStageExecutorKey.Execute => ProposalExecute,
            ProposalStageExecutorKey.Archive => ProposalArchive,
            _ => throw new ArgumentOutOfRangeException(nameof(stageKey), stageKey, null)
        };
    }

    /// <summary>
    /// Null or blank input throws. Example: " AutoTask.Last30Days " becomes "autotask.last30days",
    /// and the legacy prefix is then swapped to give "hagitask.last30days", which equals
    /// CalreroTaskLast30days.
    /// </summary>
    public static string NormalizeScriptKey(string? scriptKey)
    {
        if (string.IsNullOrWhiteSpace(scriptKey))
        {
            throw new ArgumentException("scriptKey is required.", nameof(scriptKey));
        }

        var normalized = scriptKey.Trim().ToLowerInvariant();
        return IsLegacyCalreroTaskScriptKey(normalized)
            ? CalreroTaskScriptKeyPrefix + normalized[LegacyCalreroTaskScriptKeyPrefix.Length..]
            : normalized;
    }

    /// <summary>
    /// The check is ordinal and case-sensitive, so mixed-case input such as "AutoTask.x" matches
    /// only after NormalizeScriptKey has lowercased it.
    /// </summary>
    public static bool IsLegacyCalreroTaskScriptKey(string scriptKey)
    {
        return scriptKey.StartsWith(LegacyCalreroTaskScriptKeyPrefix, StringComparison.Ordinal);
    }

    /// <summary>
    /// Unlike NormalizeScriptKey, null or blank input yields an empty string instead of throwing.
    /// "AUTOTASK" maps to "hagitask".
    /// </summary>
    public static string NormalizeGroupKey(string? groupKey)
    {
        var normalized = (groupKey ?? string.Empty).Trim().ToLowerInvariant();
        return normalized == LegacyCalreroTaskGroup ? CalreroTaskGroup : normalized;
    }

    /// <summary>
    /// Null or blank input throws here through NormalizeScriptKey, whereas IsFallbackScriptKey
    /// checks for blank first and returns false.
    /// </summary>
    public static bool IsPromptScriptKey(string? scriptKey)
    {
        return NormalizeScriptKey(scriptKey).StartsWith("prompt.", StringComparison.Ordinal);
    }

    public static bool IsFallbackScriptKey(string? scriptKey)
    {
        return !string.IsNullOrWhiteSpace(scriptKey)
            && string.Equals(NormalizeScriptKey(scriptKey), FallbackEmergencyTeam, StringComparison.Ordinal);
    }

    public static string BuildPromptScriptKey(string? scenario)
    {
        if (string.IsNullOrWhiteSpace(scenario))
        {
            throw new ArgumentException("scenario is required.", nameof(scenario));
        }

        return $"prompt.{scenario.Trim().ToLowerInvariant()}";
    }

    /// <summary>
    /// Returns the text before the first dot, for example "Auto-Compose-Commit.v2" gives
    /// "auto-compose-commit". Input with no dot, or with a dot only at index 0, is returned whole
    /// after normalizing.
    /// </summary>
    public static string GetScenarioFromPromptId(string? promptId)
    {
        var normalized = (promptId ?? string.Empty).Trim().ToLowerInvariant();
        if (string.IsNullOrWhiteSpace(normalized))
        {
            return string.Empty;
        }

        var separatorIndex = normalized.IndexOf('.');
        return separatorIndex > 0 ? normalized[..separatorIndex] : normalized;
    }

    /// <summary>
    /// A non-blank requested key always wins and is only normalized. Otherwise a null or empty
    /// prompt id gives the backend preset, two scenarios map to fixed keys, and any other scenario,
    /// such as "review.x", becomes "prompt.review".
    /// </summary>
    public static string ResolveCalreroTaskScriptKey(string? promptId, string? requestedScriptKey = null)
    {
        if (!string.IsNullOrWhiteSpace(requestedScriptKey))
        {
            return NormalizeScriptKey(requestedScriptKey);
        }

        var scenario = GetScenarioFromPromptId(promptId);
        return scenario switch
        {
            "auto-compose-commit" => CalreroTaskAutoComposeCommit,
            "research-investigation" => CalreroTaskResearchInvestigation,
            "" => CalreroTaskBackendPreset,
            _ => BuildPromptScriptKey(scenario)
        };
    }
}
