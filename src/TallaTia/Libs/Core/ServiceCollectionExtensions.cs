using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using TallaTia.Libs.Core.Discovery;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Core.Process;

namespace TallaTia.Libs.Core;

/// <summary>Registers the core library services with a <see cref="IServiceCollection"/>.</summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the executable resolver, the CLI process manager, CLI discovery, the cgroup scope probe and the
    /// runtime environment resolver as singletons. Every registration is a TryAdd, so one made earlier, or a
    /// Replace made later, wins.
    /// </summary>
    public static IServiceCollection AddTallaTiaCore(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);
        services.TryAddSingleton<CliExecutableResolver>();
        services.TryAddSingleton<CliProcessManager>();
        services.TryAddSingleton<CliDiscoveryService>();
        services.TryAddSingleton(_ => CgroupScopeCapabilityProbe.Default);
        services.TryAddSingleton<RuntimeEnvironmentResolver>();
        services.TryAddSingleton<IRuntimeEnvironmentResolver>(provider => provider.GetRequiredService<RuntimeEnvironmentResolver>());
        return services;
    }
}
