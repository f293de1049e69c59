using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace CalsaBex.Models;

/// <summary>
/// Client marker of a Session Launch request, read from the <c>X-Calrero-Client</c> header.
/// </summary>
public sealed record SessionClientOrigin(string Kind, string Version) {
    /// <summary>
    /// Kind must start with a letter and is at most 32 characters; version is 1–64 characters. For
    /// example, "Desktop/1.4.0+b2" parses to kind "desktop", version "1.4.0+b2".
    /// </summary>
    private static readonly Regex MarkerRegex = new(
        @"^(?<kind>[A-Za-z][A-Za-z0-9-]{0,31})/(?<version>[A-Za-z0-9.+-]{1,64})$",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    public const string HeaderName = "X-Calrero-Client";

    /// <summary>
    /// Parses the single <c>X-Calrero-Client</c> header value of a Session Launch request.
    /// Null when absent, repeated, or not the two-segment marker shape — origin is
    /// descriptive metadata, so unrecognized values are simply ignored.
    /// </summary>
    public static SessionClientOrigin? TryParse(IReadOnlyList<string>? headerValues) {
        // A repeated header gives two values and is rejected rather than choosing one.
        if (headerValues is not { Count: 1 }) {
            return null;
        }
        var match = MarkerRegex.Match(headerValues[0] ?? string.Empty);
        // Only kind is lowercased; version keeps its case as sent.
        return match.Success ? new SessionClientOrigin(match.Groups["kind"].Value.ToLowerInvariant(), match.Groups["version"].Value) : null;
    }

    public JsonObject ToMetadataObject() => new() { ["kind"] = Kind, ["version"] = Version };
}

/// <summary>
/// One Session's firing provenance: which Saved Plan fired, under which name, by what Trigger,
/// and when. The optional reason records an explicit confirmation skip.
/// </summary>
public sealed record SessionOrigin(string PlanId, string PlanName, string Trigger,
                                   DateTimeOffset TriggeredAt, string? ConfirmationSkippedReason = null) {
    public JsonObject ToMetadataObject() {
        var metadata = new JsonObject {
            ["planId"] = PlanId,
            ["planName"] = PlanName,
            ["trigger"] = Trigger,
            ["triggeredAt"] = TriggeredAt.UtcDateTime.ToString("O", CultureInfo.InvariantCulture)
        };
        // The key is added only when a reason is given, so its presence alone signals that
        // confirmation was skipped.
        if (ConfirmationSkippedReason is not null) {
            metadata["confirmationSkipped"] = ConfirmationSkippedReason;
        }
        return metadata;
    }

    public string ToMetadataJson() => ToMetadataObject().ToJsonString();
}
