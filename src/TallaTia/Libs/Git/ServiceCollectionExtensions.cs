using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace TallaTia.Libs.Git;

/// <summary>
/// Registers the Git client and its dependencies with the .NET service container.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers a singleton <see cref="IGitClient"/> using the supplied options.
    /// </summary>
    /// <param name="services">The service collection to update.</param>
    /// <param name="configure">An optional options callback.</param>
    /// <returns>The same service collection instance.</returns>
    public static IServiceCollection AddTallaTiaGit(this IServiceCollection services, Action<GitClientOptions>? configure = null)
    {
        ArgumentNullException.ThrowIfNull(services);

        // Options are built and configured once, here, so later edits to the same object still
        // reach the client, which is created lazily on first resolve.
        var options = new GitClientOptions();
        configure?.Invoke(options);

        // Replace swaps out an earlier IGitClient registration, so calling this twice leaves one
        // singleton built from the last options.
        services.Replace(ServiceDescriptor.Singleton<IGitClient>(_ => new GitClient(options)));
        return services;
    }
}
