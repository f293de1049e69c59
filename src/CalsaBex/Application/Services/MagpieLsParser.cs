using System.Text.RegularExpressions;

namespace CalsaBex.Application.Services;

/// <summary>
/// One Magpie-managed executor as reported by 'magpie ls'.
/// </summary>
public sealed record MagpieLsRow(string? Model, string? ConfigPath);

/// <summary>
/// Parses the display table of 'magpie ls' (Agent = display name, Model =
/// configured model or "—", followed by config paths). Rows keyed by PCode
/// executor id.
/// </summary>
public static class MagpieLsParser
{
    /// <summary>
    /// Display name -> executor id, independent of the shown order.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> ExecutorByDisplayName =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Claude Code"] = "claude-code",
            ["Codex"] = "codex",
            ["Gemini CLI"] = "gemini",
            ["OpenCode"] = "opencode",
            ["Pi"] = "pi",
            ["Copilot CLI"] = "copilot",
            ["omp"] = "omp",
        };

    /// <summary>
    /// A row needs leading whitespace and at least two spaces after the name, so names containing
    /// single spaces such as "Claude Code" stay whole. Header lines without an indent are skipped.
    /// </summary>
    private static readonly Regex RowPattern = new(
        @"^\s+(?<name>\S.*?)\s{2,}(?<rest>\S.*)$",
        RegexOptions.Compiled);

    private static readonly Regex ColumnSeparator = new(@"\s{2,}", RegexOptions.Compiled);

    public static IReadOnlyDictionary<string, MagpieLsRow> Parse(string output)
    {
        var result = new Dictionary<string, MagpieLsRow>(StringComparer.Ordinal);
        // Splitting on '\n' and then trimming '\r' handles both LF and CRLF output.
        foreach (var rawLine in output.Split('\n'))
        {
            var line = rawLine.TrimEnd('\r');
            var match = RowPattern.Match(line);
            if (!match.Success)
            {
                continue;
            }

            var display = match.Groups["name"].Value.Trim();
            // Rows whose display name is not in the map are dropped.
            if (!ExecutorByDisplayName.TryGetValue(display, out var executorId))
            {
                continue;
            }

            var columns = ColumnSeparator.Split(match.Groups["rest"].Value.Trim());
            // A dash placeholder or an empty first column means no configured model.
            string? model = columns[0] is "—" or "-" or "" ? null : columns[0];
            // The last column that looks like a path is taken as the config path.
            var configPath = columns.LastOrDefault(column =>
                column.StartsWith('~') || column.StartsWith('/'));
            // If the same executor appears twice, the later row wins.
            result[executorId] = new MagpieLsRow(model, configPath);
        }

        return result;
    }
}
