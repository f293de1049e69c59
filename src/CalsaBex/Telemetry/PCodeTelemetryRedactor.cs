/*
 * Reduces SQL command text to a lower-case leading word and the first table name found after FROM,
 * INTO, UPDATE, JOIN or TABLE. All other text, including any literal values, is dropped. Both
 * parts are returned in a record with an "operation:table" summary.
 */
using System.Text.RegularExpressions;

namespace CalsaBex.Telemetry;

public sealed class CalsaBexTelemetryRedactor
{
    private static readonly Regex OperationRegex = new(
        @"^\s*(?<operation>[A-Za-z]+)",
        RegexOptions.Compiled);

    private static readonly Regex TableRegex = new(
        @"\b(?:FROM|INTO|UPDATE|JOIN|TABLE)\s+(?<target>[\[\]\""`A-Za-z0-9_\.]+)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public RedactedDatabaseCommand DescribeDatabaseCommand(string? commandText)
    {
        // Null, empty or whitespace-only text yields "unknown" as both operation and summary, with
        // a null target.
        if (string.IsNullOrWhiteSpace(commandText))
        {
            return new RedactedDatabaseCommand("unknown", null, "unknown");
        }

        var operationMatch = OperationRegex.Match(commandText);
        var operation = operationMatch.Groups["operation"].Value;
        // Text that starts with a non-letter, such as "(SELECT", fails to match, so the group is
        // empty and the operation becomes "unknown".
        var normalizedOperation = string.IsNullOrWhiteSpace(operation) ? "unknown" : operation.ToLowerInvariant();

        var tableMatch = TableRegex.Match(commandText);
        // Only the first keyword match is used: for INSERT INTO "public"."orders" the target is
        // "orders" and the summary is "insert:orders".
        var target = tableMatch.Success ? NormalizeIdentifier(tableMatch.Groups["target"].Value) : null;
        var summary = target is null
            ? normalizedOperation
            : $"{normalizedOperation}:{target}";

        return new RedactedDatabaseCommand(normalizedOperation, target, summary);
    }

    /// <summary>
    /// Keeps only the last dot-separated segment, so "dbo.Users" becomes "users".
    /// </summary>
    private static string NormalizeIdentifier(string identifier)
    {
        var trimmed = identifier.Trim().Trim('[', ']', '"', '`');
        var lastSegment = trimmed
            .Split('.', StringSplitOptions.RemoveEmptyEntries)
            .LastOrDefault() ?? trimmed;

        return lastSegment.Trim('"', '`').ToLowerInvariant();
    }
}

public sealed record RedactedDatabaseCommand(
    string Operation,
    string? Target,
    string Summary);
