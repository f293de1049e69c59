using System.Text.Json;
using CalsaBex.ClaudeHelper.AI.Models;

namespace CalsaBex.ClaudeHelper.AI.Providers;

/// <summary>
/// Reads the normalized messages the provider library makes of ACP-style tools: failures
/// ("error"), cumulative assistant text and tool-call updates.
/// </summary>
internal static class NormalizedAcpCliAdapter
{
    private const int SummaryMaxLength = 256;

    /// <summary>
    /// What is known of one tool call so far; later updates often carry only the changed fields.
    /// </summary>
    internal sealed class ToolCallSnapshot
    {
        public string? Name { get; set; }

        public string? Kind { get; set; }

        public string? Arguments { get; set; }
    }

    /// <summary>
    /// A payload with an "error" (a string, or an object with "message") is a failure.
    /// </summary>
    public static bool TryGetFailureMessage(JsonElement content, out string? failureMessage)
    {
        failureMessage = null;
        if (content.ValueKind != JsonValueKind.Object || !content.TryGetProperty("error", out var error))
        {
            return false;
        }

        failureMessage = error.ValueKind switch
        {
            JsonValueKind.String => error.GetString(),
            JsonValueKind.Object when error.TryGetProperty("message", out var message) && message.ValueKind == JsonValueKind.String
                => message.GetString(),
            JsonValueKind.Null or JsonValueKind.Undefined or JsonValueKind.False => null,
            _ => error.GetRawText(),
        };

        return !string.IsNullOrWhiteSpace(failureMessage);
    }

    /// <summary>
    /// The library reports the assistant text gathered so far; this yields only what was added
    /// since the previous report. Text that does not continue the previous one is taken whole.
    /// </summary>
    public static bool TryCreateIncrementalAssistantDelta(string? text, ref string? previousText, out string delta)
    {
        delta = string.Empty;
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        if (previousText is not null && text.StartsWith(previousText, StringComparison.Ordinal))
        {
            delta = text[previousText.Length..];
        }
        else
        {
            delta = text;
        }

        previousText = text;
        return delta.Length > 0;
    }

    /// <summary>
    /// Builds a delta from a tool-call update ("toolCallId" with title, kind, status, rawInput,
    /// rawOutput), merging it into the snapshot kept for that call.
    /// </summary>
    public static bool TryBuildToolCallDelta(
        JsonElement content,
        IDictionary<string, ToolCallSnapshot> snapshots,
        out AIToolCallDelta? delta)
    {
        delta = null;
        if (content.ValueKind != JsonValueKind.Object
            || !content.TryGetProperty("toolCallId", out var idElement)
            || idElement.ValueKind != JsonValueKind.String
            || string.IsNullOrWhiteSpace(idElement.GetString()))
        {
            return false;
        }

        var id = idElement.GetString()!;
        if (!snapshots.TryGetValue(id, out var snapshot))
        {
            snapshot = new ToolCallSnapshot();
            snapshots[id] = snapshot;
        }

        snapshot.Name = GetString(content, "title") ?? snapshot.Name;
        snapshot.Kind = GetString(content, "kind") ?? snapshot.Kind;
        snapshot.Arguments = GetRaw(content, "rawInput") ?? snapshot.Arguments;

        var status = GetString(content, "status") switch
        {
            "completed" => AIToolCallLifecycleStatus.Completed,
            "failed" => AIToolCallLifecycleStatus.Failed,
            _ => AIToolCallLifecycleStatus.Running,
        };
        var output = GetRaw(content, "rawOutput");
        var isFailure = status == AIToolCallLifecycleStatus.Failed;

        delta = new AIToolCallDelta
        {
            Id = id,
            Name = snapshot.Name ?? snapshot.Kind ?? "tool_call",
            RawName = snapshot.Name,
            Kind = snapshot.Kind,
            Arguments = snapshot.Arguments,
            ArgumentSummary = Summarize(snapshot.Arguments),
            Status = status,
            ResultSummary = isFailure ? string.Empty : Summarize(output),
            ErrorSummary = isFailure ? Summarize(output) : string.Empty,
            Timestamp = DateTimeOffset.UtcNow,
        };
        return true;
    }

    private static string? GetString(JsonElement content, string name)
        => content.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String && !string.IsNullOrWhiteSpace(value.GetString())
            ? value.GetString()
            : null;

    private static string? GetRaw(JsonElement content, string name)
    {
        if (!content.TryGetProperty(name, out var value))
        {
            return null;
        }

        return value.ValueKind switch
        {
            JsonValueKind.Null or JsonValueKind.Undefined => null,
            JsonValueKind.String => value.GetString(),
            _ => value.GetRawText(),
        };
    }

    private static string Summarize(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        var normalized = text.Replace("\r\n", "\n");
        return normalized.Length <= SummaryMaxLength ? normalized : normalized[..SummaryMaxLength] + "...";
    }
}
