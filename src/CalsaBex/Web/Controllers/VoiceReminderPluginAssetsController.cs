/*
 * Serves voice reminder plugin asset files over HTTP. GetAsync asks the catalog service to resolve
 * a plugin id and asset path to a file on disk, answers 404 when it gets null, and otherwise
 * returns the file with a content type guessed from its extension. GetLegacyBundledSoundAsync maps
 * a few fixed sound file names onto plugin assets and then calls GetAsync, so both paths share the
 * same lookup and headers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using CalsaBex.Application;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
public class VoiceReminderPluginAssetsController : AbpControllerBase
{
    private static readonly FileExtensionContentTypeProvider ContentTypeProvider = new();
    /// <summary>
    /// Matched case-insensitively, and the caller trims first, so " CRISP.WAV" resolves to plugin
    /// crisp-reminder, asset crisp.wav; any other name gives 404.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, (string pluginId, string assetPath)> LegacySoundMap =
        new Dictionary<string, (string pluginId, string assetPath)>(StringComparer.OrdinalIgnoreCase)
        {
            ["crisp.wav"] = ("crisp-reminder", "crisp.wav"),
            ["gentle.wav"] = ("gentle-reminder", "gentle.wav"),
            ["buy_sell.wav"] = ("buy-sell-reminder", "buy_sell.wav")
        };

    private readonly IVoiceReminderCatalogService _voiceReminderCatalogService;

    public VoiceReminderPluginAssetsController(IVoiceReminderCatalogService voiceReminderCatalogService)
    {
        _voiceReminderCatalogService = voiceReminderCatalogService;
    }

    /// <summary>
    /// Both routes reach this action; the catch-all segment lets assetPath contain slashes.
    /// </summary>
    [HttpGet("/voice-reminder-plugins/{pluginId}/assets/{*assetPath}")]
    [HttpGet("/api/Notification/voice-reminder-plugin-assets/{pluginId}/assets/{*assetPath}")]
    public async Task<IActionResult> GetAsync(
        string pluginId,
        string assetPath,
        CancellationToken cancellationToken = default)
    {
        var asset = await _voiceReminderCatalogService.GetPluginAssetAsync(pluginId, assetPath, cancellationToken);
        if (asset is null)
        {
            return NotFound();
        }

        // Extensions the provider does not know fall back to application/octet-stream instead of
        // failing.
        if (!ContentTypeProvider.TryGetContentType(asset.PhysicalPath, out var contentType))
        {
            contentType = "application/octet-stream";
        }

        return PhysicalFile(asset.PhysicalPath, contentType);
    }

    [HttpGet("/sound/{assetFile}")]
    public Task<IActionResult> GetLegacyBundledSoundAsync(
        string assetFile,
        CancellationToken cancellationToken = default)
    {
        if (!LegacySoundMap.TryGetValue(assetFile.Trim(), out var legacyAsset))
        {
            return Task.FromResult<IActionResult>(NotFound());
        }

        return GetAsync(legacyAsset.pluginId, legacyAsset.assetPath, cancellationToken);
    }
}
