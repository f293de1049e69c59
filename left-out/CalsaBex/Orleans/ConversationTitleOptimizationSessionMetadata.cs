/*
 * Keeps the state of one title-optimization run inside a conversation's JSON metadata string,
 * under the "conversationTitleOptimization" property, while leaving every other property of the
 * root object as it was. Initialize writes the first snapshot. Each Mark method reads the current
 * snapshot, changes a few fields on a record copy and returns the rewritten metadata. The check
 * methods read that same snapshot: a run can be dispatched only while it is pending, and its
 * result can be written back only while it is running and the title still matches the placeholder
 * captured at creation.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using CalsaBex.Application.Contracts.Dto;

namespace CalsaBex.Orleans;

public static class ConversationTitleOptimizationSessionMetadata
{
    /// <summary>
    /// Serialized shape of a run. Properties absent from stored JSON keep their initializer
    /// defaults, so an empty stored object reads back as skipped.
    /// </summary>
    public sealed record Snapshot
    {
        public bool IsDefaultTitleAtCreate { get; init; }

        public string Status { get; init; } = Statuses.Skipped;

        /// <summary>
        /// Normalized title captured by Initialize; the checks below compare against it to detect
        /// that the title changed since creation.
        /// </summary>
        public string PlaceholderTitleSnapshot { get; init; } = string.Empty;

        public string? OptimizedFromMessageId { get; init; }

        public string? OptimizedTitle { get; init; }

        public ProposalOptimizationDungeonSettingsDto? DungeonSettings { get; init; }

        /// <summary>
        /// Set true only by Initialize when the title was a default one; every Mark method except
        /// MarkRunning sets it false, and none sets it back to true.
        /// </summary>
        public bool WritebackAllowed { get; init; }

        public string? Reason { get; init; }

        public string? Error { get; init; }

        public DateTime? StartedAtUtc { get; init; }

        public DateTime? CompletedAtUtc { get; init; }

        public DateTime UpdatedAtUtc { get; init; } = DateTime.UtcNow;
    }

    public static class Statuses
    {
        public const string Pending = "pending";
        public const string Running = "running";
        public const string Completed = "completed";
        public const string Skipped = "skipped";
        public const string Failed = "failed";
    }

    public static class Reasons
    {
        public const string UserProvidedTitle = "user-provided-title";
        public const string ManualRename = "manual-rename";
        public const string NotFirstUserMessage = "not-first-user-message";
        public const string NoUsableCandidate = "no-usable-candidate";
        public const string TitleOwnershipChanged = "title-ownership-changed";
    }

    /// <summary>
    /// Returns null when the property is missing, is JSON null, or cannot be deserialized into a
    /// Snapshot; every other method treats null as "no run tracked".
    /// </summary>
    public static Snapshot? Read(string? metadata)
    {
        var root = ParseMetadata(metadata);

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
            return null;
        }
    }

    /// <summary>
    /// Replaces any existing snapshot. With a default title the run starts pending with writeback
    /// allowed and no reason; otherwise it starts skipped with writeback off and reason
    /// user-provided-title.
    /// </summary>
    public static string Initialize(string? metadata, string title, bool isDefaultTitleAtCreate)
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
    /// All four conditions must hold, so a snapshot that has moved past pending, or has had
    /// writeback switched off, is never dispatched again.
    /// </summary>
    public static bool IsDispatchEligible(string? metadata)
    {
        var snapshot = Read(metadata);
        return snapshot is not null
            && snapshot.IsDefaultTitleAtCreate
            && snapshot.WritebackAllowed
            && snapshot.Status == Statuses.Pending;
    }

    /// <summary>
    /// When no snapshot exists, this and the other Mark methods return the input unchanged (null
    /// becomes an empty string), so only Initialize ever creates a snapshot.
    /// </summary>
    public static string MarkRunning(string? metadata, string? optimizedFromMessageId)
    {
        var snapshot = Read(metadata);
        if (snapshot is null)
        {
            return metadata ?? string.Empty;
        }

        // Clears any earlier reason and error but leaves WritebackAllowed as it was, so
        // CanApplyOptimizedTitle still depends on how the run was initialized.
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

    public static string MarkCompleted(string? metadata, string? optimizedTitle, ProposalOptimizationDungeonSettingsDto? dungeonSettings = null)
    {
        var snapshot = Read(metadata);
        if (snapshot is null)
        {
            return metadata ?? string.Empty;
        }

        // Turning writeback off here makes CanApplyOptimizedTitle return false from now on, even
        // if the title still matches the placeholder.
        return Upsert(metadata, snapshot with
        {
            Status = Statuses.Completed,
            OptimizedTitle = NormalizeNullable(optimizedTitle),
            DungeonSettings = NormalizeDungeonSettings(dungeonSettings),
            WritebackAllowed = false,
            CompletedAtUtc = DateTime.UtcNow,
            UpdatedAtUtc = DateTime.UtcNow,
            Reason = null,
            Error = null
        });
    }

    public static string MarkFailed(string? metadata, string? error)
    {
        var snapshot = Read(metadata);
        if (snapshot is null)
        {
            return metadata ?? string.Empty;
        }

        // Only Error is replaced; any existing Reason is kept. A blank error message is stored as
        // null.
        return Upsert(metadata, snapshot with
        {
            Status = Statuses.Failed,
            WritebackAllowed = false,
            UpdatedAtUtc = DateTime.UtcNow,
            Error = NormalizeNullable(error)
        });
    }

    public static string MarkSkipped(string? metadata, string? reason, string? currentTitle = null)
    {
        var snapshot = Read(metadata);
        if (snapshot is null)
        {
            return metadata ?? string.Empty;
        }

        // A blank reason is stored as null rather than as an empty string.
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

    public static string MarkManualRename(string? metadata)
    {
        var snapshot = Read(metadata);
        if (snapshot is null)
        {
            return metadata ?? string.Empty;
        }

        // A rename during pending or running ends the run as skipped; completed, failed or skipped
        // runs keep their status but still lose writeback and get the manual-rename reason.
        var nextStatus = snapshot.Status is Statuses.Pending or Statuses.Running
            ? Statuses.Skipped
            : snapshot.Status;

        return Upsert(metadata, snapshot with
        {
            Status = nextStatus,
            WritebackAllowed = false,
            Reason = Reasons.ManualRename,
            UpdatedAtUtc = DateTime.UtcNow
        });
    }

    /// <summary>
    /// Both titles are normalized before the ordinal comparison. Example: placeholder "New chat"
    /// and current title "  New chat\r\n" both become "New chat", giving true; a current title of
    /// "Trip plan" gives false.
    /// </summary>
    public static bool CanApplyOptimizedTitle(string? metadata, string? currentTitle)
    {
        var snapshot = Read(metadata);
        if (snapshot is null
            || !snapshot.IsDefaultTitleAtCreate
            || !snapshot.WritebackAllowed
            || snapshot.Status != Statuses.Running)
        {
            return false;
        }

        return string.Equals(
            Normalize(snapshot.PlaceholderTitleSnapshot),
            Normalize(currentTitle),
            StringComparison.Ordinal);
    }

    /// <summary>
    /// Does not look at status or writeback. The candidate must be non-blank after normalization
    /// and differ from both the placeholder and the current title, so proposing the existing title
    /// is rejected.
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
    /// Only the tracking property is replaced. If the incoming metadata was malformed, the result
    /// holds just this property and the unreadable text is dropped.
    /// </summary>
    private static string Upsert(string? metadata, Snapshot snapshot)
    {
        var root = ParseMetadata(metadata);
        root["conversationTitleOptimization"] = JsonSerializer.SerializeToNode(snapshot);
        return root.ToJsonString();
    }

    /// <summary>
    /// Text that parses to an array, a plain value or JSON null fails the JsonObject cast and also
    /// yields an empty object; only a JsonException is caught here.
    /// </summary>
    private static JsonObject ParseMetadata(string? metadata)
    {
        if (string.IsNullOrWhiteSpace(metadata))
        {
            return new JsonObject();
        }

        try
        {
            return JsonNode.Parse(metadata) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            return new JsonObject();
        }
    }

    /// <summary>
    /// Turns CRLF into LF and trims the ends; null or whitespace-only input becomes an empty
    /// string. A lone CR is left in place.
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

    /// <summary>
    /// Each string field is normalized, with blanks becoming null. Extension entries with a blank
    /// key or value are dropped. If nothing usable remains, the method returns null, so a settings
    /// object holding only blanks is not stored.
    /// </summary>
    private static ProposalOptimizationDungeonSettingsDto? NormalizeDungeonSettings(ProposalOptimizationDungeonSettingsDto? dungeonSettings)
    {
        if (dungeonSettings is null)
        {
            return null;
        }

        var scriptKey = NormalizeNullable(dungeonSettings.ScriptKey);
        if (!string.IsNullOrWhiteSpace(scriptKey))
        {
            // The catalog call runs only for a non-blank key, so a null key is never passed to it.
            scriptKey = HeroDungeonCatalog.NormalizeScriptKey(scriptKey);
        }

        var selectedHeroId = NormalizeNullable(dungeonSettings.SelectedHeroId);
        var captainHeroId = NormalizeNullable(dungeonSettings.CaptainHeroId);
        var rosterId = NormalizeNullable(dungeonSettings.RosterId);
        // Keys are matched case-insensitively, so "Mode" and "mode" collapse into one entry and
        // the later value wins.
        var extensionFields = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var pair in dungeonSettings.ExtensionFields ?? new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase))
        {
            var key = NormalizeNullable(pair.Key);
            var value = NormalizeNullable(pair.Value);
            if (key is not null && value is not null)
            {
                extensionFields[key] = value;
            }
        }

        if (scriptKey is null
            && selectedHeroId is null
            && captainHeroId is null
            && rosterId is null
            && extensionFields.Count == 0)
        {
            return null;
        }

        return new ProposalOptimizationDungeonSettingsDto
        {
            ScriptKey = scriptKey,
            SelectedHeroId = selectedHeroId,
            CaptainHeroId = captainHeroId,
            RosterId = rosterId,
            ExtensionFields = extensionFields
        };
    }
}
