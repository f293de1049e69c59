using System.Text.RegularExpressions;

namespace CalsaBex.DomainServices;

public static partial class OpenSpecChangeMarkdownParser
{
    /// <summary>
    /// Compared case-insensitively against the whole trimmed line, so "## Why:" or "## Why it
    /// matters" do not match.
    /// </summary>
    private const string WhySectionHeading = "## why";

    /// <summary>
    /// Falls back to the change name for the title and an empty summary when the Markdown is blank
    /// or has no usable heading.
    /// </summary>
    public static (string Title, string Summary) Parse(string changeName, string proposalMarkdown)
    {
        if (string.IsNullOrWhiteSpace(proposalMarkdown))
        {
            return (changeName, string.Empty);
        }

        // Strips a leading byte order mark so a first-line "# " heading is still recognised.
        var lines = proposalMarkdown.TrimStart('\uFEFF').Split(["\r\n", "\n"], StringSplitOptions.None);
        var fenced = MarkFencedLines(lines);
        var title = ReadTitle(lines, fenced) ?? changeName;
        var summary = ReadSummary(lines, fenced) ?? string.Empty;
        return (title, summary);
    }

    private static string? ReadTitle(IReadOnlyList<string> lines, bool[] fenced)
    {
        for (var index = 0; index < lines.Count; index++)
        {
            if (fenced[index])
            {
                continue;
            }

            var trimmed = lines[index].TrimStart();
            // Only level-one headings count; "## x" fails because its second character is not a
            // space or tab.
            if (!trimmed.StartsWith("# ", StringComparison.Ordinal) &&
                !trimmed.StartsWith("#\t", StringComparison.Ordinal))
            {
                continue;
            }

            // For "# Proposal: Add cache" the title becomes "Add cache"; a bare "# Proposal" gives
            // empty, so the change name is used.
            var title = StripProposalLabel(trimmed[2..].Trim());
            return string.IsNullOrWhiteSpace(title) ? null : CollapseWhitespace(title);
        }

        return null;
    }

    private static string? ReadSummary(IReadOnlyList<string> lines, bool[] fenced)
    {
        for (var index = 0; index < lines.Count; index++)
        {
            // The first "## Why" section wins; if it has no paragraph, the search falls back to
            // the first paragraph anywhere in the file.
            if (fenced[index] || !string.Equals(lines[index].Trim(), WhySectionHeading, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var section = ReadParagraph(lines, fenced, index + 1, stopAtHeading: true);
            if (section is null)
            {
                break;
            }

            return section;
        }

        return ReadParagraph(lines, fenced, 0, stopAtHeading: false);
    }

    private static string? ReadParagraph(
        IReadOnlyList<string> lines,
        bool[] fenced,
        int start,
        bool stopAtHeading)
    {
        var paragraph = new List<string>();
        for (var index = start; index < lines.Count; index++)
        {
            var line = lines[index].Trim();
            // Any line starting with '#' counts as a heading, so the title line itself is skipped
            // as a boundary.
            var isHeading = line.StartsWith('#');
            var isBoundary = fenced[index] || line.Length == 0 || isHeading;
            if (isBoundary)
            {
                if (paragraph.Count > 0)
                {
                    break;
                }

                // Inside the Why section, reaching the next heading before any text means the
                // section is empty.
                if (isHeading && stopAtHeading)
                {
                    break;
                }

                continue;
            }

            paragraph.Add(line);
        }

        return paragraph.Count == 0 ? null : CollapseWhitespace(string.Join(' ', paragraph));
    }

    /// <summary>
    /// A fence closes only on the same marker that opened it, so "~~~" inside a "```" block stays
    /// fenced; an unclosed fence fences the rest of the file.
    /// </summary>
    private static bool[] MarkFencedLines(IReadOnlyList<string> lines)
    {
        var fenced = new bool[lines.Count];
        string? activeFence = null;

        for (var index = 0; index < lines.Count; index++)
        {
            var trimmed = lines[index].TrimStart();
            var fence = trimmed.StartsWith("```", StringComparison.Ordinal)
                ? "```"
                : trimmed.StartsWith("~~~", StringComparison.Ordinal)
                    ? "~~~"
                    : null;

            if (activeFence is not null)
            {
                fenced[index] = true;
                if (fence == activeFence)
                {
                    activeFence = null;
                }

                continue;
            }

            if (fence is not null)
            {
                fenced[index] = true;
                activeFence = fence;
            }
        }

        return fenced;
    }

    private static string StripProposalLabel(string heading)
    {
        if (heading.Equals("Proposal", StringComparison.OrdinalIgnoreCase))
        {
            return string.Empty;
        }

        var match = ProposalLabelRegex().Match(heading);
        return match.Success ? heading[match.Length..].Trim() : heading;
    }

    private static string CollapseWhitespace(string text) => WhitespaceRegex().Replace(text, " ").Trim();

    /// <summary>
    /// Accepts both ASCII and full-width colons after "Proposal".
    /// </summary>
    [GeneratedRegex(@"^Proposal\s*[:：]\s*", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex ProposalLabelRegex();

    [GeneratedRegex(@"\s+")]
    private static partial Regex WhitespaceRegex();
}
