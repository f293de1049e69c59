using System.Text.Json;

namespace CalsaBex.Orleans;

/// <summary>
/// Provides deterministic routing helpers for proposal lifecycle achievement telemetry.
/// </summary>
public static class ProposalLifecycleAchievementRouting
{
    /// <summary>
    /// Determines whether the supplied timeline code participates in proposal lifecycle achievement routing.
    /// </summary>
    /// <param name="code">The canonical timeline code.</param>
    /// <returns><c>true</c> when the timeline code is one of the supported proposal lifecycle milestones.</returns>
    public static bool IsSupportedTimelineCode(string code)
    {
        // agent.completed counts as supported here but neither resolver maps it, so it passes this
        // check yet yields no achievement.
        return string.Equals(code, "session.created", StringComparison.OrdinalIgnoreCase)
               || string.Equals(code, "proposal.generated", StringComparison.OrdinalIgnoreCase)
               || string.Equals(code, "proposal.executed", StringComparison.OrdinalIgnoreCase)
               || string.Equals(code, "proposal.archived", StringComparison.OrdinalIgnoreCase)
               || string.Equals(code, "agent.completed", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Resolves the daily achievement type associated with a proposal lifecycle milestone.
    /// </summary>
    /// <param name="code">The canonical timeline code.</param>
    /// <param name="metadataJson">The serialized milestone metadata.</param>
    /// <returns>The matching daily achievement type, or <c>null</c> when the milestone is out of scope.</returns>
    public static string? ResolveAchievementType(string code, string? metadataJson)
    {
        // A created session only counts when its metadata marks it as a proposal session; other
        // session types return null.
        if (string.Equals(code, "session.created", StringComparison.OrdinalIgnoreCase)
            && IsProposalSession(metadataJson))
        {
            return "daily.proposal.create";
        }

        if (string.Equals(code, "proposal.generated", StringComparison.OrdinalIgnoreCase))
        {
            return "daily.proposal.generate";
        }

        if (string.Equals(code, "proposal.executed", StringComparison.OrdinalIgnoreCase))
        {
            return "daily.proposal.execute";
        }

        if (string.Equals(code, "proposal.archived", StringComparison.OrdinalIgnoreCase))
        {
            return "daily.proposal.archive";
        }

        return null;
    }

    /// <summary>
    /// Returns every daily counter a milestone feeds: empty when out of scope, one type in general,
    /// and two for a proposal session created from the CLI, which also counts toward
    /// "daily.proposal.create.cli".
    /// </summary>
    public static IReadOnlyList<string> ResolveAchievementTypes(string code, string? metadataJson)
    {
        var achievementType = ResolveAchievementType(code, metadataJson);
        if (achievementType == null)
        {
            return [];
        }

        // Ordinal comparison is enough because ResolveAchievementType only returns these literals.
        if (achievementType.Equals("daily.proposal.create", StringComparison.Ordinal) && IsCliClient(metadataJson))
        {
            return ["daily.proposal.create", "daily.proposal.create.cli"];
        }

        return [achievementType];
    }

    /// <summary>
    /// Resolves the all-time proposal counter associated with a proposal lifecycle milestone.
    /// </summary>
    /// <param name="code">The canonical timeline code.</param>
    /// <param name="metadataJson">The serialized milestone metadata.</param>
    /// <returns>The matching counter key, or <c>null</c> when the milestone is out of scope.</returns>
    public static string? ResolveGlobalAchievementType(string code, string? metadataJson)
    {
        // Same filter as the daily resolver, so daily and all-time create counts stay in step.
        if (string.Equals(code, "session.created", StringComparison.OrdinalIgnoreCase)
            && IsProposalSession(metadataJson))
        {
            return "create";
        }

        if (string.Equals(code, "proposal.generated", StringComparison.OrdinalIgnoreCase))
        {
            return "generate";
        }

        if (string.Equals(code, "proposal.executed", StringComparison.OrdinalIgnoreCase))
        {
            return "execute";
        }

        if (string.Equals(code, "proposal.archived", StringComparison.OrdinalIgnoreCase))
        {
            return "archive";
        }

        return null;
    }

    /// <summary>
    /// Metadata must be a JSON object with a string "clientKind" equal to "cli", in any case;
    /// missing, null, empty or malformed metadata counts as not CLI.
    /// </summary>
    private static bool IsCliClient(string? metadataJson)
    {
        if (string.IsNullOrWhiteSpace(metadataJson))
        {
            return false;
        }

        try
        {
            // Disposed at the end of the call so the parser's pooled buffers are returned.
            using var document = JsonDocument.Parse(metadataJson);
            return document.RootElement.TryGetProperty("clientKind", out var clientKindElement)
                && clientKindElement.ValueKind == JsonValueKind.String
                && string.Equals(clientKindElement.GetString(), "cli", StringComparison.OrdinalIgnoreCase);
        }
        catch (JsonException)
        {
            // Malformed metadata drops only the CLI extra counter, not the base achievement.
            return false;
        }
    }

    /// <summary>
    /// True only for a string "sessionType" of "Proposal", in any case. A non-string value, missing
    /// property or unparsable JSON gives false.
    /// </summary>
    private static bool IsProposalSession(string? metadataJson)
    {
        if (string.IsNullOrWhiteSpace(metadataJson))
        {
            return false;
        }

        try
        {
            using var document = JsonDocument.Parse(metadataJson);
            // Checking ValueKind before GetString keeps a number or object value from throwing.
            if (!document.RootElement.TryGetProperty("sessionType", out var sessionTypeElement)
                || sessionTypeElement.ValueKind != JsonValueKind.String)
            {
                return false;
            }

            return string.Equals(sessionTypeElement.GetString(), "Proposal", StringComparison.OrdinalIgnoreCase);
        }
        catch (JsonException)
        {
            // Unparsable metadata means the session is not counted as a proposal creation.
            return false;
        }
    }
}
