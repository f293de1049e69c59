/*
 * Turns free proposal text into lowercase, hyphen-normalized keywords, repository names,
 * whitespace-collapsed summaries and redacted text, and scores whether one keyword is a likely
 * typo of another. AnalyzeKeywords streams regex tokens through two normalizations (observed, then
 * canonical). It drops stop words, keeps first-seen keywords up to a cap, and records each
 * differing observed spelling as an alias of its canonical form. ScoreTypoCorrection normalizes
 * both words the same way and rejects separator-only or badly mismatched pairs. It then assigns a
 * fixed confidence from a transposition or edit-distance rule and adds a capped evidence bonus,
 * which the two threshold checks compare against. Every member is static, and nothing is kept
 * between calls.
 */
using System.Text.RegularExpressions;

namespace CalsaBex.DomainServices.ProposalDescriptionMemory;

internal static partial class ProposalDescriptionMemoryTextAnalyzer
{
    /// <summary>
    /// Caps only the keyword list; aliases from tokens beyond the cap are still collected.
    /// </summary>
    private const int MaxKeywordCount = 24;
    /// <summary>
    /// Lowest score ScoreTypoCorrection will return at all.
    /// </summary>
    private const double HighConfidenceTypoCorrectionThreshold = 0.85;
    /// <summary>
    /// Stricter bar for persisting: a distance-2 match starting at 0.86 only clears it with
    /// evidence, e.g. evidence 3 gives 0.89.
    /// </summary>
    private const double StoredTypoCorrectionThreshold = 0.88;

    /// <summary>
    /// Compared against the canonical keyword case-insensitively, so tokens such as "Proposal" or
    /// "the" never become keywords or aliases.
    /// </summary>
    private static readonly HashSet<string> StopWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "the", "and", "for", "with", "that", "this", "from", "into", "have", "has", "need", "will", "should", "must",
        "when", "then", "than", "your", "about", "proposal", "description", "title", "project", "user", "repo",
        "repository", "repositories", "please", "using", "used", "also", "where", "what", "why", "how", "new", "idea",
        "main", "task", "issue", "problem", "solution", "impact", "背景", "问题", "方案", "影响", "项目", "需要", "用户",
        "优化", "描述", "标题", "仓库"
    };

    public static List<string> ExtractKeywords(params string[] texts)
    {
        // Convenience form with no locale; the alias mappings are discarded.
        return AnalyzeKeywords(string.Empty, texts).Keywords;
    }

    public static ProposalDescriptionKeywordExtractionResult AnalyzeKeywords(string locale, params string[] texts)
    {
        var rawKeywords = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var observedByCanonical = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        foreach (var match in ExtractRawKeywordTokens(texts))
        {
            // Observed form is trimmed, backtick-stripped, lowercased and cut to 48 chars; the
            // canonical form then turns runs of '.' or '_' into '-', so "Auth_Service" becomes
            // observed "auth_service" and canonical "auth-service".
            var observed = NormalizeObservedKeyword(match);
            var normalized = NormalizeKeyword(observed);
            if (string.IsNullOrWhiteSpace(normalized) || StopWords.Contains(normalized))
            {
                continue;
            }

            // seen.Add runs first, so after 24 keywords are kept, later new keywords are still
            // marked seen but never listed, and repeated keywords never change the order.
            if (seen.Add(normalized) && rawKeywords.Count < MaxKeywordCount)
            {
                rawKeywords.Add(normalized);
            }

            // Only spellings that differ from their canonical form become aliases, e.g.
            // "auth_service" under "auth-service".
            if (!StringComparer.OrdinalIgnoreCase.Equals(observed, normalized))
            {
                if (!observedByCanonical.TryGetValue(normalized, out var aliases))
                {
                    aliases = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    observedByCanonical[normalized] = aliases;
                }

                aliases.Add(observed);
            }
        }

        // Keywords keep first-seen order, while aliases are sorted by canonical keyword and then
        // alias, so the same input always yields the same mapping order.
        return new ProposalDescriptionKeywordExtractionResult
        {
            Keywords = rawKeywords,
            AliasMappings = observedByCanonical
                .OrderBy(pair => pair.Key, StringComparer.OrdinalIgnoreCase)
                .SelectMany(pair => pair.Value
                    .OrderBy(alias => alias, StringComparer.OrdinalIgnoreCase)
                    .Select(alias => new ProposalDescriptionSemanticAliasRecord
                    {
                        AliasKeyword = alias,
                        CanonicalKeyword = pair.Key,
                        Locale = locale
                    }))
                .ToList()
        };
    }

    public static ProposalDescriptionSemanticCorrectionEntry? ScoreTypoCorrection(
        string inputKeyword,
        string canonicalKeyword,
        string locale,
        int evidenceCount = 0)
    {
        // Both sides use the same normalization, and the returned entry stores these normalized
        // forms rather than the raw arguments.
        var normalizedInput = NormalizeKeyword(inputKeyword);
        var normalizedCanonical = NormalizeKeyword(canonicalKeyword);
        // Pairs differing only by '-', '_' or '.' are not treated as typos, e.g. "foobar" and
        // "foo-bar" share the signature "foobar".
        if (string.IsNullOrWhiteSpace(normalizedInput) ||
            string.IsNullOrWhiteSpace(normalizedCanonical) ||
            StringComparer.OrdinalIgnoreCase.Equals(normalizedInput, normalizedCanonical) ||
            StringComparer.Ordinal.Equals(BuildKeywordSignature(normalizedInput), BuildKeywordSignature(normalizedCanonical)))
        {
            return null;
        }

        var maxLength = Math.Max(normalizedInput.Length, normalizedCanonical.Length);
        // Words under four characters, or whose lengths differ by more than two, are never
        // corrected.
        if (maxLength < 4 || Math.Abs(normalizedInput.Length - normalizedCanonical.Length) > 2)
        {
            return null;
        }

        var distance = ComputeLevenshteinDistance(normalizedInput, normalizedCanonical);
        var similarity = 1d - ((double)distance / maxLength);
        var prefixLength = CountSharedPrefix(normalizedInput, normalizedCanonical);
        var suffixLength = CountSharedSuffix(normalizedInput, normalizedCanonical);

        double confidence;
        string reason;
        // Checked first because Levenshtein counts a swap as two edits; "depoly" against "deploy"
        // swaps positions 3 and 4 and scores 0.9 at any length from four up.
        if (HasSingleAdjacentTransposition(normalizedInput, normalizedCanonical))
        {
            confidence = 0.9;
            reason = "transposed-characters";
        }
        else if (distance == 1 && similarity >= 0.80)
        {
            confidence = 0.91;
            reason = "edit-distance-1";
        }
        else if (distance == 2 && similarity >= 0.82 && (prefixLength >= 3 || suffixLength >= 3))
        {
            confidence = 0.86;
            reason = "edit-distance-2";
        }
        else
        {
            return null;
        }

        // Each evidence point adds 0.01, capped at 0.06 from six points on.
        confidence += Math.Min(0.06, evidenceCount * 0.01);
        if (confidence < HighConfidenceTypoCorrectionThreshold)
        {
            return null;
        }

        return new ProposalDescriptionSemanticCorrectionEntry
        {
            InputKeyword = normalizedInput,
            CanonicalKeyword = normalizedCanonical,
            Locale = locale,
            Confidence = Math.Round(confidence, 4),
            Reason = reason,
            EvidenceCount = Math.Max(1, evidenceCount)
        };
    }

    public static bool IsHighConfidenceCorrection(ProposalDescriptionSemanticCorrectionEntry correction)
    {
        return correction.Confidence >= HighConfidenceTypoCorrectionThreshold;
    }

    public static bool ShouldPersistCorrection(ProposalDescriptionSemanticCorrectionEntry correction)
    {
        return correction.Confidence >= StoredTypoCorrectionThreshold;
    }

    public static List<string> ExtractRepositoryNames(params string[] texts)
    {
        var repositories = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var text in texts)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                continue;
            }

            foreach (Match match in RepositoryRegex().Matches(text))
            {
                var value = match.Value.Trim().Trim('`');
                // Both the full path and its last segment are added, e.g. "`org/repo`" yields
                // "org/repo" and then "repo".
                AddRepositoryToken(value, seen, repositories);
                var basename = value.Split(['/', '\\'], StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
                if (!string.IsNullOrWhiteSpace(basename))
                {
                    AddRepositoryToken(basename, seen, repositories);
                }
            }
        }

        return repositories;
    }

    public static string BuildSummary(string text, int maxLength = 180)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        // Every whitespace run, newlines included, becomes a single space.
        var normalized = WhitespaceRegex().Replace(text, " ").Trim();
        return normalized.Length <= maxLength
            ? normalized
            : normalized[..Math.Max(0, maxLength - 3)].TrimEnd() + "...";
    }

    public static string SanitizeText(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        // Keeps the key as written but replaces the separator and value, so "Token: abc" becomes
        // "Token=[REDACTED]".
        return SecretRegex().Replace(text, "${key}=[REDACTED]");
    }

    internal static string NormalizeKeyword(string value)
    {
        var normalized = NormalizeObservedKeyword(value);
        if (string.IsNullOrWhiteSpace(normalized))
        {
            return string.Empty;
        }

        normalized = SeparatorRegex().Replace(normalized, "-");
        // Collapses hyphen runs and trims edge hyphens, then re-applies the 2-char minimum, so
        // "_a_" becomes "a" and is dropped.
        normalized = RepeatedHyphenRegex().Replace(normalized, "-").Trim('-');
        return normalized.Length < 2 ? string.Empty : normalized[..Math.Min(48, normalized.Length)];
    }

    private static IEnumerable<string> ExtractRawKeywordTokens(IEnumerable<string> texts)
    {
        foreach (var text in texts)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                continue;
            }

            // Tokens are ASCII runs of 2–48 characters starting with a letter or digit, or runs of
            // 2–8 CJK ideographs.
            foreach (Match match in KeywordRegex().Matches(text))
            {
                yield return match.Value;
            }
        }
    }

    private static string NormalizeObservedKeyword(string value)
    {
        var normalized = value.Trim().Trim('`').ToLowerInvariant();
        return normalized.Length < 2 ? string.Empty : normalized[..Math.Min(48, normalized.Length)];
    }

    private static string BuildKeywordSignature(string value)
    {
        // Strips every '-', '_' and '.' so separator variants compare equal.
        return SignatureCleanupRegex().Replace(value, string.Empty);
    }

    private static int CountSharedPrefix(string left, string right)
    {
        var limit = Math.Min(left.Length, right.Length);
        var index = 0;
        while (index < limit && left[index] == right[index])
        {
            index++;
        }

        return index;
    }

    private static int CountSharedSuffix(string left, string right)
    {
        // Walks both strings from their own ends, so words of different length still compare their
        // tails.
        var leftIndex = left.Length - 1;
        var rightIndex = right.Length - 1;
        var matches = 0;
        while (leftIndex >= 0 && rightIndex >= 0 && left[leftIndex] == right[rightIndex])
        {
            matches++;
            leftIndex--;
            rightIndex--;
        }

        return matches;
    }

    private static bool HasSingleAdjacentTransposition(string left, string right)
    {
        if (left.Length != right.Length || left.Length < 4)
        {
            return false;
        }

        var mismatches = new List<int>(capacity: 2);
        for (var index = 0; index < left.Length; index++)
        {
            if (left[index] == right[index])
            {
                continue;
            }

            mismatches.Add(index);
            // Stops at a third mismatch, since a single swap leaves exactly two.
            if (mismatches.Count > 2)
            {
                return false;
            }
        }

        // The two mismatches must be neighbours holding each other's characters.
        return mismatches.Count == 2 &&
               mismatches[1] == mismatches[0] + 1 &&
               left[mismatches[0]] == right[mismatches[1]] &&
               left[mismatches[1]] == right[mismatches[0]];
    }

    private static int ComputeLevenshteinDistance(string left, string right)
    {
        if (left.Length == 0)
        {
            return right.Length;
        }

        if (right.Length == 0)
        {
            return left.Length;
        }

        // Keeps only two rows of the edit-distance table, so memory grows with the right string
        // only.
        var previous = new int[right.Length + 1];
        var current = new int[right.Length + 1];

        for (var column = 0; column <= right.Length; column++)
        {
            // First row is the cost of building each prefix of right from an empty string.
            previous[column] = column;
        }

        for (var row = 1; row <= left.Length; row++)
        {
            current[0] = row;
            for (var column = 1; column <= right.Length; column++)
            {
                var substitutionCost = left[row - 1] == right[column - 1] ? 0 : 1;
                current[column] = Math.Min(
                    Math.Min(current[column - 1] + 1, previous[column] + 1),
                    previous[column - 1] + substitutionCost);
            }

            (previous, current) = (current, previous);
        }

        // After the last swap the most recent row sits in previous, so its final cell is the
        // distance.
        return previous[right.Length];
    }

    private static void AddRepositoryToken(string value, HashSet<string> seen, List<string> result)
    {
        var token = value.Trim();
        // Tokens are trimmed, limited to 2–120 characters and deduplicated case-insensitively in
        // first-seen order.
        if (token.Length < 2 || token.Length > 120 || !seen.Add(token))
        {
            return;
        }

        result.Add(token);
    }

    [GeneratedRegex(@"[A-Za-z0-9][A-Za-z0-9._-]{1,47}|[\u4e00-\u9fff]{2,8}", RegexOptions.Compiled)]
    private static partial Regex KeywordRegex();

    /// <summary>
    /// At least one '/' or '\' separator is required, so single words never count as repositories.
    /// </summary>
    [GeneratedRegex(@"`?[A-Za-z0-9._-]+(?:[/\\][A-Za-z0-9._-]+)+`?", RegexOptions.Compiled)]
    private static partial Regex RepositoryRegex();

    [GeneratedRegex(@"\s+", RegexOptions.Compiled)]
    private static partial Regex WhitespaceRegex();

    /// <summary>
    /// Key names match case-insensitively, with an optional '_' or '-' inside "apikey"; the value
    /// runs to the next whitespace.
    /// </summary>
    [GeneratedRegex(@"(?<key>(?i:api[_-]?key|token|secret|password))\s*[:=]\s*\S+", RegexOptions.Compiled)]
    private static partial Regex SecretRegex();

    [GeneratedRegex(@"[._]+", RegexOptions.Compiled)]
    private static partial Regex SeparatorRegex();

    [GeneratedRegex(@"-+", RegexOptions.Compiled)]
    private static partial Regex RepeatedHyphenRegex();

    [GeneratedRegex(@"[-_\.]+", RegexOptions.Compiled)]
    private static partial Regex SignatureCleanupRegex();
}
