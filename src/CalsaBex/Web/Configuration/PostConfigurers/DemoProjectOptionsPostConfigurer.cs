using Microsoft.Extensions.Options;
using CalsaBex.Application;
using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.Web.Configuration.PostConfigurers;

/// <summary>
/// Resolves bundled demo project paths using the process base directory so the path is
/// independent of the working directory at runtime (e.g. PWD=/ in container).
/// </summary>
public sealed class DemoProjectOptionsPostConfigurer : IPostConfigureOptions<DemoProjectOptions>
{
    /// <summary>
    /// Anchors the demo path to AppContext.BaseDirectory, defaulting to Resources/MonoSpecsDemo
    /// when it is blank.
    /// </summary>
    public void PostConfigure(string? name, DemoProjectOptions options)
    {
        var configuredPath = string.IsNullOrWhiteSpace(options.BundledDirectoryPath)
            ? "Resources/MonoSpecsDemo"
            : options.BundledDirectoryPath;

        options.BundledDirectoryPath = RuntimePathResolver.ResolveProgramPath(
            configuredPath,
            AppContext.BaseDirectory);
    }
}
