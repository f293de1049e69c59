/*
 * Reads and writes managed install metadata for a skill directory. Writing records the normalized
 * request with a UTC timestamp and returns a bool.
 */
#pragma warning disable CS8618
#nullable disable
using System;

namespace CalsaBex.Application.Services
{
    public interface ILocalSkillManagedInstallMetadataStore
    {
        LocalSkillManagedInstallMetadata TryRead(string skillDirectoryPath);

        bool TryWrite(
            string skillDirectoryPath,
            NormalizedSkillInstallRequest request,
            DateTimeOffset recordedAtUtc);
    }
}
