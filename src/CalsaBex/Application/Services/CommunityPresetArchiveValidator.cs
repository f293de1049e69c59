using System.IO.Compression;
using System.Security.Cryptography;

namespace CalsaBex.Application.Services;

/// <summary>
/// Unpacks a community preset archive (zip) into a staging folder and checks it is a preset package: no entry may
/// leave the folder or be a link, the counts and sizes stay within limits, and a <c>manifest.json</c> sits at the
/// package root (the archive root, or its one top-level folder).
/// </summary>
public sealed class CommunityPresetArchiveValidator : ICommunityPresetArchiveValidator
{
    internal const int MaxEntries = 2000;
    internal const long MaxExtractedBytes = 64L * 1024 * 1024;

    public async Task<CommunityPresetArchiveValidationResult> ExtractAndValidateAsync(
        byte[] archive,
        string stagingDirectory,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(archive);
        var sha256 = Convert.ToHexString(SHA256.HashData(archive)).ToLowerInvariant();
        if (archive.Length == 0)
        {
            return CommunityPresetArchiveValidationResult.Invalid("The package archive is empty.", sha256);
        }

        var extractRoot = Path.GetFullPath(Path.Combine(stagingDirectory, "package"));
        Directory.CreateDirectory(extractRoot);
        try
        {
            using var zip = new ZipArchive(new MemoryStream(archive, writable: false), ZipArchiveMode.Read);
            if (zip.Entries.Count > MaxEntries)
            {
                return CommunityPresetArchiveValidationResult.Invalid($"The package holds more than {MaxEntries} entries.", sha256);
            }

            long total = 0;
            foreach (var entry in zip.Entries)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var target = Path.GetFullPath(Path.Combine(extractRoot, entry.FullName));
                if (!UserSkillBaseService.IsSameOrInside(target, extractRoot))
                {
                    return CommunityPresetArchiveValidationResult.Invalid($"The package entry '{entry.FullName}' points outside the package.", sha256);
                }

                // Unix link entries carry the S_IFLNK file type in the high bits of the external attributes.
                if (((entry.ExternalAttributes >> 16) & 0xF000) == 0xA000)
                {
                    return CommunityPresetArchiveValidationResult.Invalid($"The package entry '{entry.FullName}' is a link.", sha256);
                }

                if (entry.FullName.EndsWith('/'))
                {
                    Directory.CreateDirectory(target);
                    continue;
                }

                total += entry.Length;
                if (total > MaxExtractedBytes)
                {
                    return CommunityPresetArchiveValidationResult.Invalid("The package is too large once unpacked.", sha256);
                }

                Directory.CreateDirectory(Path.GetDirectoryName(target)!);
                await using var source = entry.Open();
                await using var destination = File.Create(target);
                await source.CopyToAsync(destination, cancellationToken);
            }
        }
        catch (InvalidDataException exception)
        {
            return CommunityPresetArchiveValidationResult.Invalid("The package is not a valid zip archive: " + exception.Message, sha256);
        }

        var packageDirectory = extractRoot;
        if (!File.Exists(Path.Combine(packageDirectory, PresetTaskCatalogProvider.ManifestFileName))
            && Directory.GetFiles(extractRoot).Length == 0
            && Directory.GetDirectories(extractRoot) is [var single])
        {
            packageDirectory = single;
        }

        return File.Exists(Path.Combine(packageDirectory, PresetTaskCatalogProvider.ManifestFileName))
            ? new CommunityPresetArchiveValidationResult(true, null, packageDirectory, sha256)
            : CommunityPresetArchiveValidationResult.Invalid("The package has no manifest.json at its root.", sha256);
    }
}
