using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using TallaTia.Libs.Core;
using TallaTia.Libs.Providers.ClaudeCode;
using TallaTia.Libs.Providers.Codebuddy;
using TallaTia.Libs.Providers.Codex;
using TallaTia.Libs.Providers.Copilot;
using TallaTia.Libs.Providers.DeepAgents;
using TallaTia.Libs.Providers.Dsh;
using TallaTia.Libs.Providers.Gemini;
using TallaTia.Libs.Providers.Hermes;
using TallaTia.Libs.Providers.Junie;
using TallaTia.Libs.Providers.Kimi;
using TallaTia.Libs.Providers.Kiro;
using TallaTia.Libs.Providers.Omp;
using TallaTia.Libs.Providers.OpenCode;
using TallaTia.Libs.Providers.Pi;
using TallaTia.Libs.Providers.QoderCli;

namespace TallaTia.Libs.Providers;

public static class TallaTiaLibsServiceCollectionExtensions
{
    /// <summary>
    /// Registers each tool's provider as a singleton under its own type and as the
    /// <see cref="ICliProvider{TOptions}"/> of its options, so a caller may replace the concrete
    /// registration and the interface follows.
    /// </summary>
    public static IServiceCollection AddTallaTiaLibs(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.AddTallaTiaCore();
        AddProvider<ClaudeCodeProvider, ClaudeCodeOptions>(services);
        AddProvider<KiroProvider, KiroOptions>(services);
        AddProvider<QoderCliProvider, QoderCliOptions>(services);
        AddProvider<KimiProvider, KimiOptions>(services);
        AddProvider<GeminiProvider, GeminiOptions>(services);
        AddProvider<JunieProvider, JunieOptions>(services);
        AddProvider<DeepAgentsProvider, DeepAgentsOptions>(services);
        AddProvider<CodebuddyProvider, CodebuddyOptions>(services);
        AddProvider<CodexProvider, CodexOptions>(services);
        AddProvider<CopilotProvider, CopilotRunOptions>(services);
        AddProvider<OpenCodeProvider, OpenCodeOptions>(services);
        AddProvider<HermesProvider, HermesOptions>(services);
        AddProvider<PiProvider, PiOptions>(services);
        AddProvider<OmpProvider, OmpOptions>(services);
        AddProvider<DshProvider, DshOptions>(services);
        services.TryAddSingleton<OpenCodeStandaloneServerHost>();
        services.TryAddSingleton<IOpenCodeStandaloneServerClient, OpenCodeStandaloneServerClient>();
        return services;
    }

    private static void AddProvider<TProvider, TOptions>(IServiceCollection services)
        where TProvider : class, ICliProvider<TOptions>
    {
        services.TryAddSingleton<TProvider>();
        services.TryAddSingleton<ICliProvider<TOptions>>(serviceProvider => serviceProvider.GetRequiredService<TProvider>());
    }
}
