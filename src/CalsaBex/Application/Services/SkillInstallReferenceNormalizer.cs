/*
 * Checks the source first, then the slug, then the id, and returns the first failure as an
 * unsupported result carrying a user message and a diagnostic message. Only when all three pass
 * does it build the install request. The request carries the catalogue's own spelling of the
 * source, a lower-cased matching key and a command preview.
 */
using System.Text.RegularExpressions;
using TallaTia.Libs.Skills.ClawHub;

namespace CalsaBex.Application.Services;

/// <summary>
/// Turns a gallery skill (id "owner/repo" or "owner/repo/slug", its catalogue source and slug) into the reference
/// the skills CLI installs, "owner/repo@slug". Only the catalogue sources the gallery searches are accepted.
/// </summary>
public sealed class SkillInstallReferenceNormalizer : ISkillInstallReferenceNormalizer
{
    /// <summary>
    /// Allows 1 to 100 characters, starting with a letter or digit and then letters, digits, '.',
    /// '_' or '-'. An empty name fails, and no part can contain '/' or '@', the separators of the
    /// reference.
    /// </summary>
    private static readonly Regex NamePattern = new("^[A-Za-z0-9][A-Za-z0-9._-]{0,99}$", RegexOptions.CultureInvariant);

    private static readonly string[] SupportedSources = [ClawHubClient.SourceInfoSh, ClawHubClient.SourceSkillsRo];

    public SkillInstallReferenceNormalizationResult Normalize(string id, string source, string skillSlug, string? version = null)
    {
        var trimmedSource = source?.Trim() ?? string.Empty;
        // The match ignores case but keeps the catalogue constant, so "SKILLS.RO"-style spellings
        // come out in one form.
        var canonicalSource = SupportedSources.FirstOrDefault(candidate => string.Equals(candidate, trimmedSource, StringComparison.OrdinalIgnoreCase));
        if (canonicalSource is null)
        {
            return Unsupported("This skill comes from a catalogue that cannot be installed from here.", $"Unsupported skill source '{trimmedSource}'.");
        }

        var slug = skillSlug?.Trim() ?? string.Empty;
        if (!NamePattern.IsMatch(slug))
        {
            return Unsupported("This skill name cannot be installed.", $"Invalid skill slug '{slug}'.");
        }

        // Whitespace and outer slashes go first: " /Acme/Tools/ " gives ["Acme", "Tools"]. A null
        // id gives [""] and "a//b" gives an empty segment, and both then fail the pattern.
        var segments = (id ?? string.Empty).Trim().Trim('/').Split('/');
        if (segments.Length is < 2 or > 3 || segments.Any(segment => !NamePattern.IsMatch(segment)))
        {
            return Unsupported("This skill has no repository the installer can fetch.", $"Skill id '{id}' is not 'owner/repo' or 'owner/repo/slug'.");
        }

        // A three-part id must end in the same slug, ignoring case.
        if (segments.Length == 3 && !string.Equals(segments[2], slug, StringComparison.OrdinalIgnoreCase))
        {
            return Unsupported("The skill id and skill name do not match.", $"Skill id '{id}' names '{segments[2]}', not '{slug}'.");
        }

        var repository = segments[0] + "/" + segments[1];
        // For id "Acme/Tools" and slug "lint", this gives SkillId "Acme/Tools/lint", reference
        // "Acme/Tools@lint" and key "acme/tools@lint". A blank version becomes null.
        var installReference = repository + "@" + slug;
        var trimmedVersion = string.IsNullOrWhiteSpace(version) ? null : version.Trim();
        return new SkillInstallReferenceNormalizationResult(
            true,
            new NormalizedSkillInstallRequest(
                repository + "/" + slug,
                canonicalSource,
                slug,
                installReference.ToLowerInvariant(),
                installReference,
                trimmedVersion,
                "skills add " + installReference + " -g -y"),
            null,
            null);
    }

    private static SkillInstallReferenceNormalizationResult Unsupported(string userMessage, string diagnosticMessage)
        => new(false, null, userMessage, diagnosticMessage);
}
