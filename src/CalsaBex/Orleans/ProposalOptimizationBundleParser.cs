/*
 * Turns a raw AI text response into a proposal optimization bundle result with a list of error and
 * warning diagnostics. Parse first strips an optional Markdown code fence and picks a JSON object
 * out of the text. It then reads the optional fields, normalizes the proposal name and records a
 * diagnostic for each missing or malformed field. The bundle counts as valid only when no
 * error-severity diagnostic was recorded; warnings never fail it. A JSON syntax error does not
 * escape Parse: it becomes a "bundle.invalid-json" error and the result is returned marked
 * invalid.
 */
using CalsaBex.Application.Contracts.Dto;
using System.Linq;
using System.Text.Json;

namespace CalsaBex.Orleans;

public sealed class ProposalOptimizationBundleParser {
    /// <summary>
    /// isDefaultTitle only decides whether a missing optimized title is reported as a warning.
    /// RawResponse is kept on every return path, so callers can always inspect the original text.
    /// </summary>
    public ProposalOptimizationBundleResultDto Parse(string rawResponse, bool isDefaultTitle) {
        var result = new ProposalOptimizationBundleResultDto
        {
            RawResponse = rawResponse
        };
        var diagnostics = new List<ProposalOptimizationDiagnosticDto>();

        // Null, empty or whitespace-only input returns before any JSON work, with a single error
        // diagnostic.
        if (string.IsNullOrWhiteSpace(rawResponse)) {
            diagnostics.Add(Error("bundle.empty", "AI returned an empty proposal optimization bundle."));
            result.Validation = CreateValidation(false, diagnostics);
            return result;
        }

        try {
            // ExtractJsonPayload can still return text that is not valid JSON; JsonDocument.Parse
            // then throws a JsonException, which the catch below handles.
            using var document = JsonDocument.Parse(ExtractJsonPayload(rawResponse));
            var root = document.RootElement;

            result.OptimizedTitle = ReadOptionalString(root, "optimizedTitle");
            result.OptimizedProposalMarkdown = ReadOptionalString(root, "optimizedProposalMarkdown");
            // The name is sanitized before it is validated, so "My Proposal!" becomes
            // "my-proposal" and passes. Only input with no letters or digits ends up empty and
            // hits the missing-name error.
            result.OptimizedProposalName = SanitizeProposalName(ReadOptionalString(root, "optimizedProposalName"));
            // The description defaults to empty rather than null, so the blank check below catches
            // both an absent and a blank value.
            result.OptimizedDescription = ReadOptionalString(root, "optimizedDescription") ?? string.Empty;
            result.ScenarioSettings = ParseScenarioSettings(root, diagnostics);

            if (string.IsNullOrWhiteSpace(result.OptimizedProposalName)) {
                diagnostics.Add(Error("bundle.missing-proposal-name", "The bundle is missing a valid optimized proposal name.", "optimizedProposalName"));
            } else if (!IsValidProposalName(result.OptimizedProposalName)) {
                diagnostics.Add(Error("bundle.invalid-proposal-name", "The optimized proposal name must be kebab-case and under 100 characters.", "optimizedProposalName"));
            }

            if (string.IsNullOrWhiteSpace(result.OptimizedDescription)) {
                diagnostics.Add(Error("bundle.missing-description", "The bundle is missing an optimized description.", "optimizedDescription"));
            }

            // A missing draft and a missing title are only warnings, so they never make the bundle
            // invalid.
            if (string.IsNullOrWhiteSpace(result.OptimizedProposalMarkdown)) {
                diagnostics.Add(Warning("bundle.optional-draft-missing", "Optional proposal draft content was not provided.", "optimizedProposalMarkdown"));
            }

            if (isDefaultTitle && string.IsNullOrWhiteSpace(result.OptimizedTitle)) {
                diagnostics.Add(Warning("bundle.optional-title-missing", "Default-title sessions did not receive an optimized title candidate.", "optimizedTitle"));
            }

            // Severity is compared case-insensitively against "error". Warnings from scenario
            // settings, the draft or the title stay in the list but leave IsValid true.
            result.Validation = CreateValidation(!diagnostics.Any(d => string.Equals(d.Severity, "error", System.StringComparison.OrdinalIgnoreCase)), diagnostics);
            return result;
        } catch (JsonException ex) {
            // The exception message is embedded so the diagnostic shows where parsing failed.
            diagnostics.Add(Error("bundle.invalid-json", $"Failed to parse proposal optimization bundle JSON: {ex.Message}"));
            result.Validation = CreateValidation(false, diagnostics);
            return result;
        }
    }

    /// <summary>
    /// Returns null when "scenarioSettings" is absent or JSON null, and also, with a warning, when
    /// it is any non-object kind. Callers tell "no settings" apart from an object by that null.
    /// </summary>
    private static ProposalOptimizationScenarioSettingsDto ParseScenarioSettings(
        JsonElement root,
        ICollection<ProposalOptimizationDiagnosticDto> diagnostics) {
        if (!root.TryGetProperty("scenarioSettings", out var scenarioSettingsElement) ||
            scenarioSettingsElement.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null) {
            return null!;
        }

        if (scenarioSettingsElement.ValueKind != JsonValueKind.Object) {
            diagnostics.Add(Warning("bundle.invalid-scenario-settings", "Scenario settings must be an object when provided.", "scenarioSettings"));
            return null!;
        }

        var settings = new ProposalOptimizationScenarioSettingsDto
        {
            ScriptKey = ReadOptionalString(scenarioSettingsElement, "scriptKey"),
            SelectedHeroId = ReadOptionalString(scenarioSettingsElement, "selectedHeroId"),
            CaptainHeroId = ReadOptionalString(scenarioSettingsElement, "captainHeroId"),
            RosterId = ReadOptionalString(scenarioSettingsElement, "rosterId")
        };

        // Only string values under extensionFields are copied; numbers, booleans, arrays and
        // nested objects are skipped. A repeated name overwrites the earlier value.
        if (scenarioSettingsElement.TryGetProperty("extensionFields", out var extensionFields) &&
            extensionFields.ValueKind == JsonValueKind.Object) {
            foreach (var property in extensionFields.EnumerateObject()) {
                if (property.Value.ValueKind == JsonValueKind.String) {
                    settings.ExtensionFields[property.Name] = property.Value.GetString() ?? string.Empty;
                }
            }
        }

        // A hero without a script key is kept but flagged as partial; the workflow service's
        // status resolution likewise reports "partial" when the script key is blank.
        if (!string.IsNullOrWhiteSpace(settings.SelectedHeroId) && string.IsNullOrWhiteSpace(settings.ScriptKey)) {
            diagnostics.Add(Warning("bundle.partial-scenario-settings", "Scenario settings supplied a hero without a script key. The settings are preserved but treated as partial.", "scenarioSettings.scriptKey"));
        }

        return settings;
    }

    /// <summary>
    /// For "```json\n{...}\n```", the first line with its language tag is dropped and everything
    /// from the last ``` on is cut, leaving "{...}\n". If no object can be selected, the trimmed,
    /// unfenced text is returned and left to fail in Parse.
    /// </summary>
    private static string ExtractJsonPayload(string rawResponse) {
        var candidate = rawResponse.Trim();
        if (candidate.StartsWith("```", System.StringComparison.Ordinal)) {
            var firstNewLine = candidate.IndexOf('\n');
            // A fence with no newline keeps its opening backticks. A lone "```" is then found at
            // index 0 below, so the candidate becomes empty and later fails as invalid JSON.
            if (firstNewLine >= 0) {
                candidate = candidate[(firstNewLine + 1)..];
            }

            var closingFence = candidate.LastIndexOf("```", System.StringComparison.Ordinal);
            if (closingFence >= 0) {
                candidate = candidate[..closingFence];
            }
        }

        return TrySelectBundleJsonObject(candidate, out var payloadCandidate)
            ? payloadCandidate
            : candidate;
    }

    /// <summary>
    /// Accepts the whole text if it parses as a JSON object. Otherwise it scans for balanced
    /// top-level {...} spans and picks the first one that parses and holds a bundle field, falling
    /// back to the first span that parses at all. For "a {\"x\":1} b {\"optimizedTitle\":\"t\"}" it
    /// picks the second span.
    /// </summary>
    private static bool TrySelectBundleJsonObject(string text, out string payload) {
        payload = string.Empty;
        if (string.IsNullOrWhiteSpace(text)) {
            return false;
        }

        if (LooksLikeBundleJson(text)) {
            payload = text;
            return true;
        }

        string? firstObjectFallback = null;
        var startIndex = -1;
        var depth = 0;
        var inString = false;
        var previousCharacterWasEscape = false;

        for (var index = 0; index < text.Length; index++) {
            var character = text[index];
            // Inside a string literal, a backslash makes the next character be skipped, so \" does
            // not end the string and braces inside strings never change the depth.
            if (inString) {
                if (previousCharacterWasEscape) {
                    previousCharacterWasEscape = false;
                    continue;
                }

                if (character == '\\') {
                    previousCharacterWasEscape = true;
                    continue;
                }

                if (character == '"') {
                    inString = false;
                }

                continue;
            }

            if (character == '"') {
                inString = true;
                continue;
            }

            if (character == '{') {
                if (depth == 0) {
                    startIndex = index;
                }

                depth++;
                continue;
            }

            // A stray '}' at depth 0 is ignored, so stray text before the payload cannot push the
            // depth below zero.
            if (character != '}' || depth == 0) {
                continue;
            }

            depth--;
            if (depth != 0 || startIndex < 0) {
                continue;
            }

            // Only spans that close back to depth 0 are tried; a nested object is parsed only as
            // part of its outer object.
            var candidate = text.Substring(startIndex, index - startIndex + 1);
            if (!LooksLikeBundleJson(candidate)) {
                continue;
            }

            if (ContainsBundleFields(candidate)) {
                payload = candidate;
                return true;
            }

            // ??= keeps the earliest span that parses as an object as the fallback; later ones
            // cannot replace it.
            firstObjectFallback ??= candidate;
        }

        if (firstObjectFallback is null) {
            return false;
        }

        payload = firstObjectFallback;
        return true;
    }

    /// <summary>
    /// Returns true only when the whole text parses with an object at the root; arrays, scalars and
    /// trailing non-JSON text give false.
    /// </summary>
    private static bool LooksLikeBundleJson(string candidate) {
        try {
            using var document = JsonDocument.Parse(candidate);
            return document.RootElement.ValueKind == JsonValueKind.Object;
        } catch (JsonException) {
            return false;
        }
    }

    /// <summary>
    /// Checks only that any of the four top-level keys is present, whatever its value, even null.
    /// </summary>
    private static bool ContainsBundleFields(string candidate) {
        try {
            using var document = JsonDocument.Parse(candidate);
            var root = document.RootElement;
            return root.TryGetProperty("optimizedProposalName", out _) ||
                   root.TryGetProperty("optimizedDescription", out _) ||
                   root.TryGetProperty("optimizedTitle", out _) ||
                   root.TryGetProperty("optimizedProposalMarkdown", out _);
        } catch (JsonException) {
            return false;
        }
    }

    /// <summary>
    /// Returns null for an absent or JSON-null property and trims strings. Other kinds are returned
    /// as their trimmed JSON text, so {"optimizedTitle": 5} yields "5".
    /// </summary>
    private static string? ReadOptionalString(JsonElement root, string propertyName) {
        if (!root.TryGetProperty(propertyName, out var element) ||
            element.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null) {
            return null;
        }

        return element.ValueKind == JsonValueKind.String
            ? element.GetString()?.Trim()
            : element.ToString().Trim();
    }

    /// <summary>
    /// Copies the diagnostics with ToList, so later additions to the caller's list do not reach the
    /// returned validation.
    /// </summary>
    private static ProposalOptimizationBundleValidationResultDto CreateValidation(
        bool isValid,
        IEnumerable<ProposalOptimizationDiagnosticDto> diagnostics) {
        return new ProposalOptimizationBundleValidationResultDto
        {
            IsValid = isValid,
            Diagnostics = diagnostics.ToList()
        };
    }

    /// <summary>
    /// The "error" and "warning" severity strings set here are what Parse's validity check compares
    /// against.
    /// </summary>
    private static ProposalOptimizationDiagnosticDto Error(string code, string message, string? field = null) => new()
    {
        Code = code,
        Message = message,
        Field = field,
        Severity = "error"
    };

    private static ProposalOptimizationDiagnosticDto Warning(string code, string message, string? field = null) => new()
    {
        Code = code,
        Message = message,
        Field = field,
        Severity = "warning"
    };

    /// <summary>
    /// Lowercases the name, turns each character outside a-z and 0-9 into a hyphen, collapses
    /// hyphen runs and trims edge hyphens. For example, "  Hello__World 2 " becomes
    /// "--hello--world-2-", then "-hello-world-2-", then "hello-world-2". Non-ASCII letters also
    /// become hyphens.
    /// </summary>
    private static string SanitizeProposalName(string? rawName) {
        if (string.IsNullOrWhiteSpace(rawName)) {
            return string.Empty;
        }

        var sanitized = ProposalOptimizationRegexes.InvalidProposalNameChars().Replace(rawName.ToLowerInvariant(), "-");
        sanitized = ProposalOptimizationRegexes.RepeatedHyphen().Replace(sanitized, "-").Trim('-');
        // A cut at 100 characters can land just after a hyphen; TrimEnd removes it, so the result
        // may be shorter than 100.
        return sanitized.Length <= 100
            ? sanitized
            : sanitized[..100].TrimEnd('-');
    }

    /// <summary>
    /// Kebab-case check: the name must be non-blank, at most 100 characters and only lowercase
    /// letters, digits and hyphens, with no leading, trailing or doubled hyphen.
    /// </summary>
    private static bool IsValidProposalName(string name) =>
        !string.IsNullOrWhiteSpace(name) &&
        name.Length <= 100 &&
        ProposalOptimizationRegexes.ValidProposalName().IsMatch(name) &&
        !name.StartsWith("-", System.StringComparison.Ordinal) &&
        !name.EndsWith("-", System.StringComparison.Ordinal) &&
        !name.Contains("--", System.StringComparison.Ordinal);
}
