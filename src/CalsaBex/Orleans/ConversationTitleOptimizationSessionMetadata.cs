/*
 * Stores a conversation's title-optimization state as a JSON object under the
 * "conversationTitleOptimization" property of a metadata string, leaving the other properties in
 * place. Initialize writes the first snapshot, as pending or skipped. Each Mark method then reads
 * the snapshot, applies its change with a record `with` copy, and writes it back through Upsert.
 * When no snapshot exists, a Mark method returns the metadata unchanged, or an empty string for
 * null, so Initialize has to run first. IsDispatchEligible, CanApplyOptimizedTitle and
 * IsCandidateUsable only read the snapshot, and all title comparisons use Normalize.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans;

/// <summary>
/// Shared metadata contract and state transitions for default-title optimization.
/// </summary>
public static class ConversationTitleOptimizationSessionMetadata
{
    /// <summary>
    /// Serialized with default System.Text.Json options, so JSON names match the property names as
    /// declared. When a property is missing from stored JSON, the initializer value applies: Status
    /// becomes "skipped" and UpdatedAtUtc becomes the time of reading.
    /// </summary>
    public sealed record Snapshot
    {
        public bool IsDefaultTitleAtCreate { get; init; }

        public string Status { get; init; } = "skipped";

        public string PlaceholderTitleSnapshot { get; init; } = string.Empty;

        public string? OptimizedFromMessageId { get; init; }

        public string? OptimizedTitle { get; init; }

        public ProposalOptimizationScenarioSettingsDto? ScenarioSettings { get; init; }

        public bool WritebackAllowed { get; init; }

        public string? Reason { get; init; }

        public string? Error { get; init; }

        public DateTime? StartedAtUtc { get; init; }

        public DateTime? CompletedAtUtc { get; init; }

        public DateTime UpdatedAtUtc { get; init; } = DateTime.UtcNow;
    }

    public static Snapshot? Read(string? metadata)
    {
        var root = ParseMetadata(metadata);
        // A missing property and a JSON null both mean no snapshot.
        if (!root.TryGetPropertyValue("conversationTitleOptimization", out var node) || node is null)
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<Snapshot>(node);
        }
        catch (Exception)
        {
            // A node that does not fit the record shape also yields null, so every Mark method
            // then leaves the metadata untouched.
            return null;
        }
    }

    /// <summary>
    /// The normalized title becomes the placeholder baseline that later checks compare against.
    /// With a default title, the status is pending and writeback is allowed. Otherwise the status
    /// is skipped, writeback is off and the reason is user-provided-title.
    /// </summary>
    public static string Initialize(string? metadata, string? title, bool isDefaultTitleAtCreate)
    {
        var snapshot = new Snapshot
        {
            IsDefaultTitleAtCreate = isDefaultTitleAtCreate,
            Status = isDefaultTitleAtCreate ? Statuses.Pending : Statuses.Skipped,
            PlaceholderTitleSnapshot = Normalize(title),
            WritebackAllowed = isDefaultTitleAtCreate,
            Reason = isDefaultTitleAtCreate ? null : Reasons.UserProvidedTitle,
            UpdatedAtUtc = DateTime.UtcNow
        };

        return Upsert(metadata, snapshot);
    }

    /// <summary>
    /// Eligible only while pending with writeback still allowed. Once a run starts and the status
    /// is running, this returns false.
    /// </summary>
    public static bool IsDispatchEligible(string? metadata)
    {
        var snapshot = Read(metadata);
        return snapshot is not null
               && snapshot.IsDefaultTitleAtCreate
               && snapshot.WritebackAllowed
               && string.Equals(snapshot.Status, Statuses.Pending, StringComparison.Ordinal);
    }

    /// <summary>
    /// Moves to running from any status and leaves WritebackAllowed unchanged.
    /// CanApplyOptimizedTitle needs both running and WritebackAllowed. Reason and Error are
    /// cleared, and a blank message id is stored as null.
    /// </summary>
    public static string MarkRunning(string? metadata, string? optimizedFromMessageId)
    {
        var snapshot = Read(metadata);
        if (snapshot is null)
        {
            return metadata ?? string.Empty;
        }

        return Upsert(metadata, snapshot with
        {
            Status = Statuses.Running,
            OptimizedFromMessageId = NormalizeNullable(optimizedFromMessageId),
            StartedAtUtc = DateTime.UtcNow,
            UpdatedAtUtc = DateTime.UtcNow,
            Reason = null,
            Error = null
        });
    }

    /// <summary>
    /// Completion switches writeback off, so CanApplyOptimizedTitle returns false from here on.
    /// Scenario settings with no non-blank field are stored as null.
    /// </summary>
    public static string MarkCompleted(
        string? metadata,
        string? optimizedTitle,
        ProposalOptimizationScenarioSettingsDto? scenarioSettings = null)
    {
        var snapshot = Read(metadata);
        if (snapshot is null)
        {
            return metadata ?? string.Empty;
        }

        return Upsert(metadata, snapshot with
        {
            Status = Statuses.Completed,
            OptimizedTitle = NormalizeNullable(optimizedTitle),
            ScenarioSettings = NormalizeScenarioSettings(scenarioSettings),
            WritebackAllowed = false,
            CompletedAtUtc = DateTime.UtcNow,
            UpdatedAtUtc = DateTime.UtcNow,
            Reason = null,
            Error = null
        });
    }

    /// <summary>
    /// Only Error is replaced. Any earlier Reason is kept.
    /// </summary>
    public static string MarkFailed(string? metadata, string? error)
    {
        var snapshot = Read(metadata);
        if (snapshot is null)
        {
            return metadata ?? string.Empty;
        }

        return Upsert(metadata, snapshot with
        {
            Status = Statuses.Failed,
            WritebackAllowed = false,
            UpdatedAtUtc = DateTime.UtcNow,
            Error = NormalizeNullable(error)
        });
    }

    /// <summary>
    /// A blank reason is stored as null.
    /// </summary>
    public static string MarkSkipped(string? metadata, string? reason, string? currentTitle = null)
    {
        var snapshot = Read(metadata);
        if (snapshot is null)
        {
            return metadata ?? string.Empty;
        }

        return Upsert(metadata, snapshot with
        {
            Status = Statuses.Skipped,
            WritebackAllowed = false,
            Reason = NormalizeNullable(reason),
            UpdatedAtUtc = DateTime.UtcNow,
            PlaceholderTitleSnapshot = string.IsNullOrWhiteSpace(currentTitle)
                ? snapshot.PlaceholderTitleSnapshot
                : snapshot.PlaceholderTitleSnapshot
        });
    }

    /// <summary>
    /// Only pending or running become skipped. Completed, failed or skipped keep their status, but
    /// still lose writeback and record manual-rename as the reason.
    /// </summary>
    public static string MarkManualRename(string? metadata)
    {
        var snapshot = Read(metadata);
        if (snapshot is null)
        {
            return metadata ?? string.Empty;
        }

        return Upsert(metadata, snapshot with
        {
            Status = string.Equals(snapshot.Status, Statuses.Pending, StringComparison.Ordinal) ||
                     string.Equals(snapshot.Status, Statuses.Running, StringComparison.Ordinal)
                ? Statuses.Skipped
                : snapshot.Status,
            WritebackAllowed = false,
            Reason = Reasons.ManualRename,
            UpdatedAtUtc = DateTime.UtcNow
        });
    }

    /// <summary>
    /// Besides the state checks, the current title must still equal the placeholder after
    /// normalization. For example, "New chat\r\n" and " New chat" both normalize to "New chat" and
    /// pass, while any edit to the wording fails.
    /// </summary>
    public static bool CanApplyOptimizedTitle(string? metadata, string? currentTitle)
    {
        var snapshot = Read(metadata);
        return snapshot is not null
               && snapshot.IsDefaultTitleAtCreate
               && snapshot.WritebackAllowed
               && string.Equals(snapshot.Status, Statuses.Running, StringComparison.Ordinal)
               && string.Equals(
                   Normalize(snapshot.PlaceholderTitleSnapshot),
                   Normalize(currentTitle),
                   StringComparison.Ordinal);
    }

    /// <summary>
    /// Does not look at status. It rejects a candidate that is blank, or that after normalization
    /// equals the placeholder or the current title.
    /// </summary>
    public static bool IsCandidateUsable(string? metadata, string? currentTitle, string? candidate)
    {
        var snapshot = Read(metadata);
        var normalizedCandidate = Normalize(candidate);
        if (snapshot is null || string.IsNullOrWhiteSpace(normalizedCandidate))
        {
            return false;
        }

        return !string.Equals(normalizedCandidate, Normalize(snapshot.PlaceholderTitleSnapshot), StringComparison.Ordinal)
               && !string.Equals(normalizedCandidate, Normalize(currentTitle), StringComparison.Ordinal);
    }

    /// <summary>
    /// Only this one property is overwritten. Other top-level properties survive, and the result is
    /// written as compact JSON.
    /// </summary>
    private static string Upsert(string? metadata, Snapshot snapshot)
    {
        var root = ParseMetadata(metadata);
        root["conversationTitleOptimization"] = JsonSerializer.SerializeToNode(snapshot);
        return root.ToJsonString();
    }

    /// <summary>
    /// Null, blank, malformed or non-object JSON, such as an array, all become an empty object. An
    /// upsert then yields metadata holding only the snapshot.
    /// </summary>
    private static JsonObject ParseMetadata(string? metadata)
    {
        if (string.IsNullOrWhiteSpace(metadata))
        {
            return [];
        }

        try
        {
            return JsonNode.Parse(metadata) as JsonObject ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>
    /// Only CRLF is converted to LF, and a lone CR is kept. Leading and trailing whitespace is
    /// trimmed.
    /// </summary>
    private static string Normalize(string? value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? string.Empty
            : value.Replace("\r\n", "\n", StringComparison.Ordinal).Trim();
    }

    private static string? NormalizeNullable(string? value)
    {
        var normalized = Normalize(value);
        return string.IsNullOrWhiteSpace(normalized) ? null : normalized;
    }

    private static ProposalOptimizationScenarioSettingsDto? NormalizeScenarioSettings(
        ProposalOptimizationScenarioSettingsDto? scenarioSettings)
    {
        if (scenarioSettings is null)
        {
            return null;
        }

        var scriptKey = NormalizeNullable(scenarioSettings.ScriptKey);
        if (!string.IsNullOrWhiteSpace(scriptKey))
        {
            // The catalog normalization runs only for a non-blank key.
            scriptKey = HeroScenarioCatalog.NormalizeScriptKey(scriptKey);
        }

        var selectedHeroId = NormalizeNullable(scenarioSettings.SelectedHeroId);
        var captainHeroId = NormalizeNullable(scenarioSettings.CaptainHeroId);
        var rosterId = NormalizeNullable(scenarioSettings.RosterId);
        // Keys are case-insensitive, so keys that differ only by case collapse, and the later one
        // wins. Pairs with a blank key or blank value are dropped.
        var extensionFields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in scenarioSettings.ExtensionFields ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase))
        {
            var key = NormalizeNullable(pair.Key);
            var value = NormalizeNullable(pair.Value);
            if (key is not null && value is not null)
            {
                extensionFields[key] = value;
            }
        }

        if (scriptKey is null &&
            selectedHeroId is null &&
            captainHeroId is null &&
            rosterId is null &&
            extensionFields.Count == 0)
        {
            // Returning null here means an all-blank settings object is never stored.
            return null;
        }

        return new ProposalOptimizationScenarioSettingsDto
        {
            ScriptKey = scriptKey,
            SelectedHeroId = selectedHeroId,
            CaptainHeroId = captainHeroId,
            RosterId = rosterId,
            ExtensionFields = extensionFields
        };
    }

    /// <summary>
    /// Compared with ordinal, case-sensitive equality throughout.
    /// </summary>
    public static class Statuses
    {
        public const string Pending = "pending";
        public const string Running = "running";
        public const string Completed = "completed";
        public const string Skipped = "skipped";
        public const string Failed = "failed";
    }

    /// <summary>
    /// Only UserProvidedTitle and ManualRename are set within this class. The others are values a
    /// caller can pass as the reason to MarkSkipped.
    /// </summary>
    public static class Reasons
    {
        public const string UserProvidedTitle = "user-provided-title";
        public const string ManualRename = "manual-rename";
        public const string NotFirstUserMessage = "not-first-user-message";
        public const string NoUsableCandidate = "no-usable-candidate";
        public const string TitleOwnershipChanged = "title-ownership-changed";
    }
}
