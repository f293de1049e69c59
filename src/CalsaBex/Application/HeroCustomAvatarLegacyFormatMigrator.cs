using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CalsaBex.Application;

/// <summary>
/// Brings stored custom avatars of the older WebP format up to the AVIF format: every size is
/// rendered again from the largest WebP file, the metadata is rewritten, and the WebP files are
/// removed. Work on one entry holds that entry's lock.
/// </summary>
public sealed class HeroCustomAvatarLegacyFormatMigrator
{
    private readonly IConfiguration _configuration;
    private readonly HeroAvatarAvifRenderer _avifRenderer;
    private readonly ILogger<HeroCustomAvatarLegacyFormatMigrator> _logger;

    public HeroCustomAvatarLegacyFormatMigrator(
        IConfiguration configuration,
        HeroAvatarAvifRenderer avifRenderer,
        ILogger<HeroCustomAvatarLegacyFormatMigrator> logger)
    {
        _configuration = configuration;
        _avifRenderer = avifRenderer;
        _logger = logger;
    }

    /// <summary>
    /// Upgrades every entry of the library; one failing entry is logged and does not stop the rest.
    /// Returns how many entries were upgraded.
    /// </summary>
    public async Task<int> UpgradeAllAsync(CancellationToken cancellationToken = default)
    {
        var root = HeroCustomAvatarLibrary.GetLibraryRootPath(_configuration);
        if (!Directory.Exists(root))
        {
            return 0;
        }

        var upgraded = 0;
        foreach (var directory in Directory.EnumerateDirectories(root))
        {
            var avatarId = Path.GetFileName(directory);
            try
            {
                if (await UpgradeEntryAsync(avatarId, cancellationToken) == HeroCustomAvatarUpgradeResult.Upgraded)
                {
                    upgraded++;
                }
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogWarning(ex, "Legacy hero avatar {AvatarId} could not be upgraded to AVIF.", avatarId);
            }
        }

        _logger.LogInformation("Upgraded {UpgradedCount} legacy hero avatars to AVIF.", upgraded);
        return upgraded;
    }

    public async Task<HeroCustomAvatarUpgradeResult> UpgradeEntryAsync(string avatarId, CancellationToken cancellationToken = default)
    {
        using var entryLock = await HeroCustomAvatarLibrary.AcquireEntryLockAsync(avatarId, cancellationToken);
        var directory = HeroCustomAvatarLibrary.GetAvatarDirectoryPath(_configuration, avatarId);
        var metadata = await HeroCustomAvatarLibrary.ReadMetadataAsync(directory, cancellationToken);
        if (metadata is null)
        {
            return HeroCustomAvatarUpgradeResult.Missing;
        }

        if (HeroCustomAvatarLibrary.HasValidAvifSet(directory, metadata))
        {
            return HeroCustomAvatarUpgradeResult.AlreadyCurrent;
        }

        if (!HeroCustomAvatarLibrary.HasLegacyWebpSet(directory))
        {
            return HeroCustomAvatarUpgradeResult.Missing;
        }

        var source = Path.Combine(directory, HeroCustomAvatarLibrary.BuildLegacyWebpFileName(HeroAvatarFormat.Sizes.Max()));
        var staging = Path.Combine(Path.GetTempPath(), $"hero-avatar-upgrade-{Guid.NewGuid():N}");
        Directory.CreateDirectory(staging);
        try
        {
            // Every size is rendered before anything in the entry changes, so a failed render
            // leaves the legacy set as it was.
            foreach (var size in HeroAvatarFormat.Sizes)
            {
                await _avifRenderer.RenderAsync(source, Path.Combine(staging, HeroAvatarFormat.BuildSizeFileName(size)), size, cancellationToken);
            }

            foreach (var size in HeroAvatarFormat.Sizes)
            {
                var fileName = HeroAvatarFormat.BuildSizeFileName(size);
                File.Move(Path.Combine(staging, fileName), Path.Combine(directory, fileName), overwrite: true);
            }

            await HeroCustomAvatarLibrary.WriteMetadataAtomicallyAsync(
                directory,
                metadata with { ContentType = HeroAvatarFormat.AvifContentType, UpdatedAtUtc = DateTime.UtcNow },
                cancellationToken);
            foreach (var size in HeroAvatarFormat.Sizes)
            {
                File.Delete(Path.Combine(directory, HeroCustomAvatarLibrary.BuildLegacyWebpFileName(size)));
            }

            return HeroCustomAvatarUpgradeResult.Upgraded;
        }
        finally
        {
            HeroCustomAvatarLibrary.TryDeleteDirectory(staging);
        }
    }
}

/// <summary>
/// Upgrades the legacy WebP custom avatars once the host has started. A failure is logged and does
/// not stop the host; entries not upgraded here are upgraded when they are first read.
/// </summary>
public sealed class HeroCustomAvatarLegacyFormatStartupActivator(
    HeroCustomAvatarLegacyFormatMigrator migrator,
    ILogger<HeroCustomAvatarLegacyFormatStartupActivator> logger) : IHostedService
{
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        try
        {
            await migrator.UpgradeAllAsync(cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            logger.LogWarning(ex, "Upgrading legacy hero avatars to AVIF failed at startup.");
        }
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
