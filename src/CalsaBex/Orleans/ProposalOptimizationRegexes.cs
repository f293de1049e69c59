/*
 * Source-generated regexes for proposal names: sanitizing uses the first two, validation uses the
 * third.
 */
using System.Text.RegularExpressions;

namespace CalsaBex.Orleans;

internal static partial class ProposalOptimizationRegexes {
    /// <summary>
    /// Uppercase letters would match here, so callers lowercase the name before replacing.
    /// </summary>
    [GeneratedRegex("[^a-z0-9]")]
    internal static partial Regex InvalidProposalNameChars();

    [GeneratedRegex("-+")]
    internal static partial Regex RepeatedHyphen();

    [GeneratedRegex("^[a-z0-9-]+$")]
    internal static partial Regex ValidProposalName();
}
