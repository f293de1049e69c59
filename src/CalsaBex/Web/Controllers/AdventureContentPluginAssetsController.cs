/*
 * Serves plugin files over HTTP: each GET route asks the catalog service to resolve a plugin's
 * asset or locale file, returns 404 when it gets null, and otherwise streams the physical file
 * from disk. Assets get a content type from their file extension, while locales are always sent as
 * UTF-8 JSON.
 */
using Microsoft.AspNetCore.Mvc;
using Volo.Abp.AspNetCore.Mvc;
using CalsaBex.Application;

namespace CalsaBex.Web.Controllers
{
    [ApiController]
    [AutoConstructor]
    public partial class AdventureContentPluginAssetsController : AbpControllerBase
    {
        /// <summary>
        /// Supplies every path this controller hands to PhysicalFile, and a null result becomes a
        /// 404.
        /// </summary>
        private readonly IAdventureContentCatalogService _adventureContentCatalogService;

        /// <summary>
        /// The catch-all {*assetPath} lets the path contain slashes, for example
        /// images/icons/a.png.
        /// </summary>
        [HttpGet("/quavazo-adventure-plugins/{pluginId}/assets/{*assetPath}")]
        public async Task<IActionResult> GetAssetAsync(
            string pluginId,
            string assetPath,
            CancellationToken cancellationToken)
        {
            var asset = await _adventureContentCatalogService.GetPluginAssetAsync(
                pluginId,
                assetPath,
                cancellationToken);
            if (asset is null)
            {
                return NotFound();
            }

            // The content type comes from the resolved file's name, not from the requested path.
            return PhysicalFile(
                asset.PhysicalPath,
                ResolveContentType(Path.GetFileName(asset.PhysicalPath)));
        }

        [HttpGet("/quavazo-adventure-plugins/{pluginId}/locales/{locale}.json")]
        public async Task<IActionResult> GetLocaleAsync(
            string pluginId,
            string locale,
            CancellationToken cancellationToken)
        {
            var localeDescriptor = await _adventureContentCatalogService.GetPluginLocaleAsync(
                pluginId,
                locale,
                cancellationToken);
            if (localeDescriptor is null)
            {
                return NotFound();
            }

            return PhysicalFile(localeDescriptor.PhysicalPath, "application/json; charset=utf-8");
        }

        private static string ResolveContentType(string fileName)
        {
            // Lowercasing makes .PNG match .png, and unknown or missing extensions fall back to
            // application/octet-stream.
            return Path.GetExtension(fileName).ToLowerInvariant() switch
            {
                ".png" => "image/png",
                ".svg" => "image/svg+xml",
                ".jpg" or ".jpeg" => "image/jpeg",
                ".webp" => "image/webp",
                _ => "application/octet-stream"
            };
        }
    }
}
