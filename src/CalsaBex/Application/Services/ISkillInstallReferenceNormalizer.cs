/*
 * Synchronously normalizes a skill install reference from an id, source, slug and optional version
 * into a result.
 */
#pragma warning disable CS8618
#nullable disable

namespace CalsaBex.Application.Services
{
    public interface ISkillInstallReferenceNormalizer
    {
        SkillInstallReferenceNormalizationResult Normalize(
            string id,
            string source,
            string skillSlug,
            string? version = null);
    }
}
