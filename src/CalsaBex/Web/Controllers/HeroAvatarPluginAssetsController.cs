/*
 * Serves static files that belong to hero avatar plugins. The catalog service turns a plugin id
 * and a relative asset path into a file on disk, and the controller sends that file with a content
 * type chosen from its extension. Any request the catalog cannot resolve gets a 404.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.StaticFiles;
using CalsaBex.Application;
using System;
using System.Threading;
using System.Threading.Tasks;
using Volo.Abp.AspNetCore.Mvc;

namespace CalsaBex.Web.Controllers;

[ApiController]
public class HeroAvatarPluginAssetsController(IHeroAvatarCatalogService heroAvatarCatalogService) : AbpControllerBase
{
    /// <summary>
    /// Built once and shared by every request. It adds an .avif mapping on top of the provider's
    /// default extension table.
    /// </summary>
    private static readonly FileExtensionContentTypeProvider ContentTypeProvider = CreateContentTypeProvider();

    private static FileExtensionContentTypeProvider CreateContentTypeProvider()
    {
        return new FileExtensionContentTypeProvider
        {
            Mappings =
            {
                [".avif"] = "image/avif"
            }
        };
    }

    [HttpGet("/hero-avatar-plugins/{pluginId}/assets/{*assetPath}")]
    public async Task<IActionResult> GetAsync(string pluginId, string assetPath, CancellationToken cancellationToken = default)
    {
        var descriptor = await heroAvatarCatalogService.GetPluginAssetAsync(pluginId, assetPath, cancellationToken);
        if (descriptor is null)
        {
            return NotFound();
        }

        // An unknown extension falls back to a generic binary type, so the file is still served
        // rather than refused.
        if (!ContentTypeProvider.TryGetContentType(descriptor.PhysicalPath, out var contentType))
        {
            contentType = "application/octet-stream";
        }

        return PhysicalFile(descriptor.PhysicalPath, contentType);
    }
}
