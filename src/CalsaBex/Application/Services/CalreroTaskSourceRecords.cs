namespace CalsaBex.Application.Services;

/// <summary>
/// A folder of CalreroTask presets that the user added as a source. Its presets load under the group id
/// <see cref="CalreroTaskSourceConstants.BuildGroupId"/> while it is enabled.
/// </summary>
public sealed record CalreroTaskSourceRecord(string Id, string DisplayName, string Path, bool Enabled, DateTimeOffset AddedAtUtc);

/// <summary>A source as the management view shows it: its load state, how many presets it gives and its place in the order.</summary>
public sealed record CalreroTaskSourceProjection(
    string Id,
    string DisplayName,
    string Path,
    string SourceKind,
    bool Enabled,
    bool Removable,
    CalreroTaskSourceStatus Status,
    int TaskCount,
    int Position,
    IReadOnlyList<PresetTaskPluginDiagnostic> Diagnostics);

public sealed record CalreroTaskSourceListResult(
    IReadOnlyList<CalreroTaskSourceProjection> Sources,
    IReadOnlyList<PresetTaskPluginDiagnostic> Diagnostics);

public sealed record CalreroTaskSourceOperationResult(
    bool Succeeded,
    CalreroTaskSourceRecord? Source,
    string? Error,
    IReadOnlyList<PresetTaskPluginDiagnostic> Diagnostics);

public sealed record CalreroTaskSourceOrderResult(
    bool Succeeded,
    string? Error,
    IReadOnlyList<CalreroTaskSourceProjection> Sources,
    IReadOnlyList<PresetTaskPluginDiagnostic> Diagnostics);

public sealed record AddCalreroTaskSourceRequest(string Path, string? DisplayName);

public sealed record CalreroTaskSourceOrderRequest(IReadOnlyList<string> SourceIds);

/// <summary>How a user source is named inside the preset catalog.</summary>
public static class CalreroTaskSourceConstants
{
    public const string GroupIdPrefix = "hagitask-source:";
    public const string SourceKind = "folder";

    public static string BuildGroupId(string sourceId) => GroupIdPrefix + sourceId;

    public static bool TryParseSourceIdFromGroupId(string? groupId, out string sourceId)
    {
        if (groupId is not null
            && groupId.StartsWith(GroupIdPrefix, StringComparison.Ordinal)
            && groupId.Length > GroupIdPrefix.Length)
        {
            sourceId = groupId[GroupIdPrefix.Length..];
            return true;
        }

        sourceId = string.Empty;
        return false;
    }
}
