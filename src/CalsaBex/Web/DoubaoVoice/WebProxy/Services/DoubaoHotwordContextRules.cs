/*
 * Turns free-form context text into a bounded list of unique lines. Text is split on newlines,
 * each line has its whitespace runs collapsed to one space, and lines that end up empty or longer
 * than 50 characters are dropped. Duplicates are matched without regard to case. The list stops at
 * 100 lines and 5000 characters, counting the newline separators, and JoinContextText puts the
 * list back together with those same separators.
 */
namespace CalsaBex.Web.DoubaoVoice.WebProxy.Services;

public static class DoubaoHotwordContextRules
{
    public const int MaxContextLineCount = 100;
    public const int MaxContextLineLength = 50;
    public const int MaxContextCharacters = 5000;

    public static IReadOnlyList<string> ParseContextText(string contextText)
    {
        if (string.IsNullOrWhiteSpace(contextText))
        {
            return Array.Empty<string>();
        }

        // NormalizeLines splits each entry on '\n' again, so passing it this single-element array
        // gives the same result as passing the raw text.
        return NormalizeLines(contextText.Split(
            '\n',
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
    }

    public static IReadOnlyList<string> NormalizeLines(IEnumerable<string> candidates)
    {
        var normalized = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var characterCount = 0;

        foreach (var candidate in candidates)
        {
            if (string.IsNullOrWhiteSpace(candidate))
            {
                continue;
            }

            var rawLines = candidate.Split(
                '\n',
                StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            foreach (var rawLine in rawLines)
            {
                var line = NormalizeLine(rawLine);
                // Deduplication runs on the normalized form, so "Foo  Bar" and "foo bar" collide
                // and the first spelling seen is kept.
                if (line is null || !seen.Add(line))
                {
                    continue;
                }

                // The line cap is checked only after dedupe, so duplicates never use up a slot.
                // Once 100 lines are kept, the rest of the input is not read at all.
                if (normalized.Count >= MaxContextLineCount)
                {
                    return normalized;
                }

                // The budget counts the '\n' that JoinContextText will insert between lines. For
                // example, two 3-character lines cost 3 + 1 + 3 = 7. A line that would go over the
                // budget is skipped rather than ending the loop, so a shorter later line can still
                // fit.
                var separatorLength = normalized.Count > 0 ? 1 : 0;
                var nextCharacterCount = characterCount + separatorLength + line.Length;
                if (nextCharacterCount > MaxContextCharacters)
                {
                    continue;
                }

                normalized.Add(line);
                characterCount = nextCharacterCount;
            }
        }

        return normalized;
    }

    public static string? JoinContextText(IReadOnlyList<string> lines)
    {
        return lines.Count > 0 ? string.Join('\n', lines) : null;
    }

    private static string? NormalizeLine(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        var builder = new System.Text.StringBuilder(value.Length);
        var previousWasWhitespace = false;
        // Any whitespace run, including tabs or a stray '\r', becomes a single space. For example,
        // "a\t\r b" becomes "a b".
        foreach (var character in value)
        {
            if (char.IsWhiteSpace(character))
            {
                if (!previousWasWhitespace)
                {
                    builder.Append(' ');
                    previousWasWhitespace = true;
                }

                continue;
            }

            builder.Append(character);
            previousWasWhitespace = false;
        }

        var normalized = builder.ToString().Trim();
        // The length limit is applied after collapsing whitespace. A line that is too long is
        // dropped whole, not truncated.
        return normalized.Length > 0 && normalized.Length <= MaxContextLineLength
            ? normalized
            : null;
    }
}
