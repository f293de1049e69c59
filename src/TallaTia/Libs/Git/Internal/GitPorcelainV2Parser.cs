/*
 * Parses NUL-separated git status porcelain v2 output into a PorcelainStatus. The result carries
 * the branch, the upstream, the ahead/behind counts and one GitStatusEntry per changed path. "#
 * branch.*" header segments fill the branch fields. Record segments are dispatched on their first
 * character to helpers. These skip a fixed number of space-separated fields to reach the path and
 * map the XY status letters to GitChangeKind. StageAllTargets and UnstageAllTargets then filter
 * parsed entries down to the paths to stage or unstage.
 */
using System.Globalization;

namespace TallaTia.Libs.Git.Internal;

/// <summary>
/// Branch is null for a detached HEAD or a missing header. Ahead and Behind stay null unless a
/// well-formed branch.ab header was read.
/// </summary>
internal sealed record PorcelainStatus(
    string? Branch,
    IReadOnlyList<GitStatusEntry> Entries,
    string? Upstream = null,
    int? Ahead = null,
    int? Behind = null);

internal static class GitPorcelainV2Parser
{
    private const char Nul = '\0';

    public static PorcelainStatus Parse(string output)
    {
        // Empty output yields no branch and an empty entry list rather than an error.
        if (string.IsNullOrEmpty(output))
        {
            return new PorcelainStatus(null, Array.Empty<GitStatusEntry>());
        }

        string? branch = null;
        string? upstream = null;
        int? ahead = null;
        int? behind = null;
        var entries = new List<GitStatusEntry>();
        // RemoveEmptyEntries drops the empty piece after the trailing NUL, which also guarantees
        // that segment[0] below exists.
        var segments = output.Split(Nul, StringSplitOptions.RemoveEmptyEntries);
        for (var index = 0; index < segments.Length; index++)
        {
            var segment = segments[index];
            if (segment.StartsWith("# ", StringComparison.Ordinal))
            {
                if (segment.StartsWith("# branch.head ", StringComparison.Ordinal))
                {
                    var head = segment["# branch.head ".Length..].Trim();
                    // A detached HEAD is reported as "(detached)"; it leaves the branch null
                    // instead of being stored as a name.
                    if (head.Length > 0 && !string.Equals(head, "(detached)", StringComparison.OrdinalIgnoreCase))
                    {
                        branch = head;
                    }
                }
                else if (segment.StartsWith("# branch.upstream ", StringComparison.Ordinal))
                {
                    var value = segment["# branch.upstream ".Length..].Trim();
                    upstream = value.Length > 0 ? value : null;
                }
                else if (segment.StartsWith("# branch.ab ", StringComparison.Ordinal))
                {
                    (ahead, behind) = ParseAheadBehind(segment["# branch.ab ".Length..]);
                }

                // Other headers, such as branch.oid, are skipped.
                continue;
            }

            // Segments starting with any other character are ignored.
            switch (segment[0])
            {
                case '?':
                    // An untracked record is "? " followed by the path, so "? new.txt" gives
                    // "new.txt"; two or fewer characters means there is no path.
                    if (segment.Length <= 2)
                    {
                        break;
                    }

                    entries.Add(new GitStatusEntry(
                        Path: segment[2..],
                        OriginalPath: null,
                        IndexChange: GitChangeKind.None,
                        WorkingTreeChange: GitChangeKind.Untracked));
                    break;

                case '1':
                    // An ordinary record "1 XY sub mH mI mW hH hI path" has eight fields before
                    // the path.
                    AddTrackedEntry(segment, 8, entries, originalPath: null);
                    break;

                case '2':
                    // With NUL separation, a rename or copy record is followed by its own segment
                    // holding the original path. Consuming it here with index++ keeps it from
                    // being parsed as a record; at the end of the output it stays null.
                    string? originalPath = null;
                    if (index + 1 < segments.Length)
                    {
                        originalPath = segments[index + 1];
                        index++;
                    }

                    // A rename/copy record has one more field than an ordinary record, the score
                    // such as "R100", making nine before the path.
                    AddTrackedEntry(segment, 9, entries, originalPath);
                    break;

                case 'u':
                    AddUnmergedEntry(segment, entries);
                    break;
            }
        }

        return new PorcelainStatus(branch, entries, upstream, ahead, behind);
    }

    // Parses a raw branch.ab value such as "+2 -1" into ahead and behind counters.
    private static (int? ahead, int? behind) ParseAheadBehind(string value)
    {
        // For "+2 -1" the tokens are "+2" and "-1", giving (2, 1); RemoveEmptyEntries ensures each
        // token has a first character to check.
        var tokens = value.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length != 2 || tokens[0][0] != '+' || tokens[1][0] != '-')
        {
            return (null, null);
        }

        // NumberStyles.None rejects signs, so the leading '+' or '-' is skipped first; if either
        // number fails to parse, both counts become null.
        var aheadParsed = int.TryParse(tokens[0].AsSpan(1), NumberStyles.None, CultureInfo.InvariantCulture, out var aheadValue);
        var behindParsed = int.TryParse(tokens[1].AsSpan(1), NumberStyles.None, CultureInfo.InvariantCulture, out var behindValue);
        return aheadParsed && behindParsed ? (aheadValue, behindValue) : (null, null);
    }

    /// <summary>
    /// Selects untracked files, unmerged paths and paths changed only in the worktree. An entry
    /// with a staged change, such as index M and worktree M, is left out.
    /// </summary>
    public static IReadOnlyList<string> StageAllTargets(IEnumerable<GitStatusEntry> entries)
        => entries
            .Where(entry => entry.WorkingTreeChange == GitChangeKind.Untracked
                || entry.IndexChange == GitChangeKind.Unmerged
                || (entry.IndexChange == GitChangeKind.None && entry.WorkingTreeChange != GitChangeKind.None))
            .Select(entry => entry.Path)
            .ToList();

    /// <summary>
    /// Selects entries with a staged change for unstaging; unmerged entries are excluded.
    /// </summary>
    public static IReadOnlyList<string> UnstageAllTargets(IEnumerable<GitStatusEntry> entries)
        => entries
            .Where(entry => entry.IndexChange is not GitChangeKind.None and not GitChangeKind.Untracked and not GitChangeKind.Unmerged)
            .Select(entry => entry.Path)
            .ToList();

    private static void AddTrackedEntry(string segment, int prefixFieldCount, List<GitStatusEntry> entries, string? originalPath)
    {
        // Fewer than four characters means there is no XY code at positions 2 and 3 to read.
        if (segment.Length < 4)
        {
            return;
        }

        var path = ExtractPath(segment, prefixFieldCount);
        if (string.IsNullOrEmpty(path))
        {
            return;
        }

        var indexChange = FromCode(segment[2]);
        var worktreeChange = FromCode(segment[3]);
        // A record whose two codes both map to None, such as "..", adds no entry.
        if (indexChange == GitChangeKind.None && worktreeChange == GitChangeKind.None)
        {
            return;
        }

        entries.Add(new GitStatusEntry(path, originalPath, indexChange, worktreeChange));
    }

    private static void AddUnmergedEntry(string segment, List<GitStatusEntry> entries)
    {
        if (segment.Length < 4)
        {
            return;
        }

        // An unmerged record "u XY sub m1 m2 m3 mW h1 h2 h3 path" has ten fields before the path.
        // Both sides are marked Unmerged whatever the XY letters are.
        var path = ExtractPath(segment, prefixFieldCount: 10);
        if (!string.IsNullOrEmpty(path))
        {
            entries.Add(new GitStatusEntry(path, null, GitChangeKind.Unmerged, GitChangeKind.Unmerged));
        }
    }

    /// <summary>
    /// Returns everything after the Nth space, so a path containing spaces stays whole. For
    /// example, with eight fields, "1 .M N... 100644 100644 100644 h1 h2 a b.txt" gives "a b.txt".
    /// Returns null when the segment has too few spaces.
    /// </summary>
    private static string? ExtractPath(string segment, int prefixFieldCount)
    {
        var start = 0;
        for (var field = 0; field < prefixFieldCount; field++)
        {
            start = segment.IndexOf(' ', start);
            if (start < 0)
            {
                return null;
            }

            start++;
        }

        return segment[start..];
    }

    /// <summary>
    /// '.' for unchanged and any unlisted letter both map to None.
    /// </summary>
    private static GitChangeKind FromCode(char code)
        => code switch
        {
            'A' => GitChangeKind.Added,
            'M' => GitChangeKind.Modified,
            'D' => GitChangeKind.Deleted,
            'R' => GitChangeKind.Renamed,
            'C' => GitChangeKind.Copied,
            'T' => GitChangeKind.TypeChanged,
            'U' => GitChangeKind.Unmerged,
            _ => GitChangeKind.None
        };
}
