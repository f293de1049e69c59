/*
 * Reads at most the first 8192 bytes of a saga's goal.md under the project's .tallatia/sagas
 * folder and decodes them as UTF-8 without a split trailing character. It then turns the Markdown
 * into a short plain-text excerpt. The text comes from the first level-2 heading titled "Goal" if
 * there is one; otherwise it comes from the first paragraph whose stripped text is non-empty.
 * Markup is removed by an ordered chain of regex replacements and whitespace is collapsed. The
 * result is capped at 240 Unicode scalar values, with a flag saying whether it was cut; a missing
 * file or an empty result gives a null excerpt.
 */
using System.Linq;
using System.Text.RegularExpressions;

namespace CalsaBex.Application.Services;

public sealed class SagaGoalExcerptReader
{
    /// <summary>
    /// Bytes past this limit are never read, so a Goal heading beyond it is not found and the
    /// paragraph fallback is used instead.
    /// </summary>
    public const int PrefixLimit = 8192;
    /// <summary>
    /// Counted in runes, not UTF-16 chars, so surrogate pairs count once.
    /// </summary>
    public const int ExcerptLimit = 240;
    /// <summary>
    /// A heading needs one to six hashes followed by a space, a tab or the end of the line, so
    /// "#Title" is treated as ordinary text.
    /// </summary>
    private static readonly Regex HeadingLine = new("^ {0,3}(#{1,6})(?:[ \\t]+(.*?))?[ \\t]*$", RegexOptions.CultureInvariant);
    /// <summary>
    /// Strips trailing closing hashes that follow whitespace, or a title made only of hashes.
    /// </summary>
    private static readonly Regex ClosingHashes = new("[ \\t]+#+[ \\t]*$|^#+$", RegexOptions.CultureInvariant);
    private static readonly Regex FenceLine = new("^ {0,3}(```|~~~)", RegexOptions.CultureInvariant);
    private static readonly Regex HorizontalRule = new("^ {0,3}([-*_])(?:[ \\t]*\\1){2,}[ \\t]*$", RegexOptions.CultureInvariant);
    /// <summary>
    /// Removes indentation, any number of quote markers, and one bullet or ordered-list number, up
    /// to 9 digits, plus the whitespace after it.
    /// </summary>
    private static readonly Regex BlockMarker = new("^\\s{0,3}(?:>\\s?)*(?:[-*+]|\\d{1,9}[.)])?\\s+", RegexOptions.CultureInvariant);
    private static readonly Regex HtmlComment = new("<!--.*?-->", RegexOptions.CultureInvariant | RegexOptions.Singleline);
    private static readonly Regex ImageOrLink = new("!?\\[([^\\]]*)\\]\\([^)]*\\)", RegexOptions.CultureInvariant);
    private static readonly Regex ReferenceLink = new("\\[([^\\]]*)\\]\\[[^\\]]*\\]", RegexOptions.CultureInvariant);
    private static readonly Regex InlineCode = new("`([^`]+)`", RegexOptions.CultureInvariant);
    private static readonly Regex StrongAsterisk = new("\\*\\*(?=\\S)(.+?)(?<=\\S)\\*\\*", RegexOptions.CultureInvariant);
    private static readonly Regex StrongUnderscore = new("__(?=\\S)(.+?)(?<=\\S)__", RegexOptions.CultureInvariant);
    private static readonly Regex Strike = new("~~(?=\\S)(.+?)(?<=\\S)~~", RegexOptions.CultureInvariant);
    private static readonly Regex EmphasisAsterisk = new("(?<!\\*)\\*(?=\\S)(.+?)(?<=\\S)\\*(?!\\*)", RegexOptions.CultureInvariant);
    /// <summary>
    /// The letter and digit guards keep snake_case words intact.
    /// </summary>
    private static readonly Regex EmphasisUnderscore = new("(?<![\\p{L}\\p{N}_])_(?=\\S)(.+?)(?<=\\S)_(?![\\p{L}\\p{N}_])", RegexOptions.CultureInvariant);
    private static readonly Regex Whitespace = new("\\s+", RegexOptions.CultureInvariant);

    public async Task<SagaGoalExcerpt> ReadAsync(string projectPath, string sagaId, CancellationToken cancellationToken = default)
    {
        SagaFileReader.ValidateId(sagaId);
        var canonicalProject = SagaPathContainment.ResolveProjectPath(projectPath);
        var sagasRoot = Path.Combine(canonicalProject, ".tallatia", "sagas");
        var prefix = await ReadPrefixAsync(SagaPathContainment.ContainedPath(canonicalProject, sagasRoot, sagaId, "goal.md"), cancellationToken);
        // A null prefix means the file or its directory was absent.
        return prefix is null ? new SagaGoalExcerpt(null, false) : Cap(ExtractText(Decode(prefix)));
    }

    private static async Task<byte[]?> ReadPrefixAsync(string path, CancellationToken cancellationToken)
    {
        try
        {
            // The sharing flags let the read proceed while another process writes or deletes the
            // file.
            await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 4096, true);
            var buffer = new byte[PrefixLimit];
            var length = 0;
            // ReadAsync may return fewer bytes than asked for, so the loop keeps reading until the
            // buffer is full or the end of the file is reached.
            while (length < buffer.Length)
            {
                var count = await stream.ReadAsync(buffer.AsMemory(length), cancellationToken);
                if (count == 0)
                    break;
                length += count;
            }
            // An empty file yields an empty array, which Cap turns into a null excerpt.
            return buffer[..length];
        }
        catch (FileNotFoundException) { return null; }
        catch (DirectoryNotFoundException) { return null; }
    }

    private static string Decode(byte[] prefix)
    {
        // The byte order mark is removed after decoding, as a character.
        return System.Text.Encoding.UTF8.GetString(prefix, 0, CompleteLength(prefix)).TrimStart('\uFEFF');
    }

    /// <summary>
    /// Walks back over up to three continuation bytes (10xxxxxx) to the last lead byte and reads
    /// the sequence length from its high bits. A sequence that would run past the end is dropped.
    /// For example, if the buffer ends E2 82, offset is Length-2 and expected is 3, so the result
    /// is Length-2.
    /// </summary>
    private static int CompleteLength(byte[] bytes)
    {
        if (bytes.Length == 0)
            return 0;
        var offset = bytes.Length - 1;
        for (var trailing = 0; trailing < 3 && offset > 0 && (bytes[offset] & 0xC0) == 0x80; offset--, trailing++) { }
        var lead = bytes[offset];
        var expected = lead < 0xC0 ? 1 : lead < 0xE0 ? 2 : lead < 0xF0 ? 3 : lead < 0xF8 ? 4 : 1;
        return offset + expected > bytes.Length ? offset : bytes.Length;
    }

    private static string ExtractText(string markdown)
    {
        var sections = Segment(markdown);
        // Segment starts a new section at every heading, so a subheading inside Goal ends it. An
        // empty Goal section returns empty text with no fallback.
        var goal = sections.FirstOrDefault(segment => segment.Level == 2 && string.Equals(segment.Title, "Goal", StringComparison.OrdinalIgnoreCase));
        if (goal is not null)
            return Normalize(goal.Lines);
        // Includes the headingless preamble section; heading lines themselves are never in Lines.
        foreach (var paragraph in sections.SelectMany(Paragraphs))
        {
            var text = Normalize(paragraph);
            if (text.Length > 0)
                return text;
        }
        return string.Empty;
    }

    private static List<Section> Segment(string markdown)
    {
        var current = new Section(0, string.Empty, new List<string>());
        var sections = new List<Section> { current };
        var inFence = false;
        foreach (var raw in markdown.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            if (FenceLine.IsMatch(raw))
            {
                // Headings inside a fence stay as content; the fence lines are kept and are
                // dropped later by Normalize.
                inFence = !inFence;
                current.Lines.Add(raw);
                continue;
            }
            var heading = inFence ? null : HeadingLine.Match(raw);
            if (heading?.Success == true)
            {
                current = new Section(heading.Groups[1].Length, ClosingHashes.Replace(heading.Groups[2].Value, string.Empty).Trim(), new List<string>());
                sections.Add(current);
                continue;
            }
            current.Lines.Add(raw);
        }
        return sections;
    }

    private static IEnumerable<List<string>> Paragraphs(Section section)
    {
        var paragraph = new List<string>();
        foreach (var line in section.Lines)
        {
            if (string.IsNullOrWhiteSpace(line))
            {
                if (paragraph.Count > 0)
                    yield return paragraph;
                paragraph = new List<string>();
                continue;
            }
            paragraph.Add(line);
        }
        if (paragraph.Count > 0)
            yield return paragraph;
    }

    private static string Normalize(IEnumerable<string> lines)
    {
        var raw = new List<string>();
        foreach (var line in lines)
        {
            if (FenceLine.IsMatch(line) || HorizontalRule.IsMatch(line))
                continue;
            raw.Add(BlockMarker.Replace(line, string.Empty));
        }
        // Lines are joined before the inline patterns run, so a comment or an emphasis that spans
        // lines still matches.
        var text = HtmlComment.Replace(string.Join(' ', raw), string.Empty);
        text = ImageOrLink.Replace(text, "$1");
        text = ReferenceLink.Replace(text, "$1");
        text = InlineCode.Replace(text, "$1");
        // Strong runs before single emphasis so that "**a**" becomes "a" rather than leaving stray
        // asterisks.
        text = StrongAsterisk.Replace(text, "$1");
        text = StrongUnderscore.Replace(text, "$1");
        text = Strike.Replace(text, "$1");
        text = EmphasisAsterisk.Replace(text, "$1");
        text = EmphasisUnderscore.Replace(text, "$1");
        return Whitespace.Replace(text, " ").Trim();
    }

    private static SagaGoalExcerpt Cap(string text)
    {
        if (text.Length == 0)
            return new SagaGoalExcerpt(null, false);
        var count = 0;
        var end = 0;
        // Once 240 runes have been counted, the next rune returns the prefix whose UTF-16 length
        // is end. Text of exactly 240 runes is returned whole, with the flag false.
        foreach (var rune in text.EnumerateRunes())
        {
            if (count == ExcerptLimit)
                return new SagaGoalExcerpt(text[..end].TrimEnd(), true);
            count++;
            end += rune.Utf16SequenceLength;
        }
        return new SagaGoalExcerpt(text, false);
    }

    private sealed record Section(int Level, string Title, List<string> Lines);
}
