/*
 * Registers the helper's services with dependency injection and runs two startup steps.
 * ConfigureServices binds option sections from configuration and pairs most of them with
 * validators, then registers prompt loading and rendering, the agent CLI providers, the ACP
 * session and mapping services, and repository scanning. Library services from AddTallaTiaLibs are
 * registered first; AddAgentCliDiscovery then replaces the runtime environment resolver and each
 * agent provider so they are built with a LocalBackendEnvironmentResolver. At startup, prompts are
 * reloaded and the process-ownership initializer is awaited, so any exception from it propagates
 * out of application initialization.
 */
using TallaTia.Libs.Providers;
using TallaTia.Libs.Core.Environment;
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
using TallaTia.Libs.Providers.Runtime;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.ClaudeHelper.AI.Mappers;
using CalsaBex.ClaudeHelper.AI.Providers;
using CalsaBex.ClaudeHelper.AI.Prompts;
using CalsaBex.ClaudeHelper.Configuration;
using CalsaBex.ClaudeHelper.Prompts;
using CalsaBex.ClaudeHelper.Prompts.Configuration;
using CalsaBex.ClaudeHelper.Services;
using CalsaBex.ClaudeHelper.Utils;
using TallaTia.Libs.Core.Process;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Volo.Abp.Modularity;
using Volo.Abp;

namespace CalsaBex.ClaudeHelper;

public class PCodeClaudeHelperModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        // GetConfiguration is the ABP extension that returns the IConfiguration already added to
        // the service collection, so the sections below are read from the host's configuration
        // sources.
        var configuration = context.Services.GetConfiguration();

        // 配置选项
        context.Services.AddOptions<OrleansTimeoutPolicy>()
            .Bind(configuration.GetSection("Orleans:TimeoutPolicy"))
            .ValidateOnStart();

        // ValidateOnStart makes the host run the IValidateOptions validators registered further
        // down when it starts, not at first use; the validators can be registered after this call
        // because they are resolved only when validation runs.
        context.Services.AddOptions<AIServiceSettings>()
            .Bind(configuration.GetSection("AI:Service"))
            .ValidateOnStart();

        context.Services.AddOptions<AIProviderOptions>()
            .Bind(configuration.GetSection("AI:Providers"))
            .ValidateOnStart();

        context.Services.AddOptions<CodexSettings>()
            .Bind(configuration.GetSection("AI:Codex"))
            .ValidateOnStart();

        context.Services.AddOptions<OpenCodeSettings>()
            .Bind(configuration.GetSection("AI:OpenCode"))
            .ValidateOnStart();

        // Unlike its neighbours this section has no ValidateOnStart; the post-configurer
        // registered below runs after binding and after every Configure action for these options.
        context.Services.AddOptions<CliProcessOwnershipOptions>()
            .Bind(configuration.GetSection("AI:CliProcessOwnership"));

        // If the section is missing, binding leaves a default-constructed ToolPermissionOptions.
        context.Services.Configure<ToolPermissionOptions>(
            configuration.GetSection("AI:ToolPermissions"));

        context.Services.AddSingleton<IPostConfigureOptions<CliProcessOwnershipOptions>, CliProcessOwnershipOptionsPostConfigurer>();
        context.Services.AddSingleton<CliProcessOwnershipStartupInitializer>();
        context.Services.AddSingleton<CodexOwnedProcessCleanupCoordinator>();
        // The providers hand each agent CLI process they start to the tracker.
        context.Services.AddSingleton<ICliProcessOwnershipTracker, CliOwnedProcessTracker>();

        // This section sits under AI:Providers, the same section bound to AIProviderOptions, so
        // both option types read from one configuration subtree.
        context.Services.AddOptions<CopilotOptions>()
            .Bind(configuration.GetSection("AI:Providers:Providers:GitHubCopilot"))
            .ValidateOnStart();

        // 注册选项验证器
        context.Services.AddSingleton<IValidateOptions<OrleansTimeoutPolicy>, OrleansTimeoutPolicyValidator>();
        context.Services.AddSingleton<IValidateOptions<AIServiceSettings>, AIServiceSettingsValidator>();
        context.Services.AddSingleton<IValidateOptions<AIProviderOptions>, AIProviderOptionsValidator>();
        context.Services.AddSingleton<IValidateOptions<CopilotOptions>, CopilotOptionsValidator>();
        context.Services.AddSingleton<IValidateOptions<CodexSettings>, CodexSettingsValidator>();
        context.Services.AddSingleton<IValidateOptions<OpenCodeSettings>, OpenCodeSettingsValidator>();

        // AI服务配置
        context.Services.AddTallaTiaLibs();
        // Must run after AddTallaTiaLibs, since it replaces services that the library registers.
        AddAgentCliDiscovery(context.Services);

        context.Services.AddOptions<PlatformConfigurationOptions>()
            .Bind(configuration.GetSection("AI:PlatformConfigurations"))
            .ValidateOnStart();

        context.Services.AddSingleton<IValidateOptions<PlatformConfigurationOptions>, PlatformConfigurationOptionsValidator>();

        // ACP 会话管理器配置
        context.Services.Configure<ACPSessionManagerOptions>(options =>
        {
            var aiSection = configuration.GetSection("AI");
            // The delegate runs when the options are first resolved: a missing key gives 50, "20"
            // gives 20, and a non-integer value makes int.Parse throw a FormatException at that
            // point.
            options.MaxSessions = int.Parse(aiSection["SessionManager:MaxSessions"] ?? "50");
            // Stays null when the key is absent.
            options.DefaultWorkingDirectory = aiSection["SessionManager:DefaultWorkingDirectory"];
        });

        // 提示词配置
        context.Services.Configure<PromptOptions>(
            configuration.GetSection("Prompts"));

        // 注册 AI 服务
        // 使用 Transient 避免 AbpHttpClientBuilderFactory 数据库依赖
        // 保持请求级别的隔离性，不影响业务逻辑
        context.Services.AddTransient<IAIService, AIService>();

        // 提示词系统服务
        // 提示词加载器（文件系统实现 - v2）
        context.Services.AddSingleton<IMemoryCache, MemoryCache>();
        context.Services.AddSingleton<IPromptLoader, FilePromptLoaderV2>();

        // 模板缓存
        context.Services.AddSingleton<TemplateCache>();

        // Handlebars 模板渲染器
        context.Services.AddSingleton(serviceProvider =>
        {
            // The Handlebars settings are read once, when this singleton is first built; later
            // changes to the Prompts section do not reach this renderer instance.
            var promptOptions = serviceProvider.GetRequiredService<IOptions<PromptOptions>>();
            return new HandlebarsTemplateRenderer(
                serviceProvider.GetRequiredService<ILoggerFactory>().CreateLogger<HandlebarsTemplateRenderer>(),
                promptOptions.Value.Handlebars);
        });

        context.Services.AddSingleton<IPromptProvider, FilePromptProvider>();

        // 规划方向提示词读取服务
        context.Services.AddSingleton<PlanningDirectionFragmentReader>();

        // 规划方向提示词渲染服务
        context.Services.AddSingleton<PlanningDirectionInstructionRenderer>();

        // The agent CLI providers are transient, so each resolution gets a new instance.
        context.Services.AddTransient<ClaudeCodeCliProvider>();

        context.Services.AddTransient<CopilotAIProvider>();

        context.Services.AddTransient<CodexCliProvider>();

        context.Services.AddTransient<CodebuddyCliProvider>();

        context.Services.AddTransient<OpenCodeCliProvider>();

        context.Services.AddTransient<HermesCliProvider>();

        context.Services.AddTransient<QoderCliProvider>();
        context.Services.AddTransient<KiroCliProvider>();

        context.Services.AddTransient<KimiCliProvider>();

        context.Services.AddTransient<GeminiCliProvider>();

        context.Services.AddTransient<DeepAgentsCliProvider>();

        context.Services.AddTransient<PiCliProvider>();

        context.Services.AddTransient<OmpCliProvider>();

        context.Services.AddTransient<JunieCliProvider>();

        context.Services.AddTransient<DshCliProvider>();

        // The delegate resolves DshProvider on each probe call, not when the resolver is
        // constructed, so the provider is built lazily as the singleton registered by
        // ReplaceProviderResolver. TimeProvider.System gives the resolver real wall-clock time.
        context.Services.AddSingleton(serviceProvider =>
            new DshImageInputResolver(
                (options, cancellationToken) => serviceProvider.GetRequiredService<DshProvider>()
                    .ProbeImageInputAsync(options, cancellationToken),
                serviceProvider.GetRequiredService<IOptions<PlatformConfigurationOptions>>(),
                TimeProvider.System));

        context.Services.AddSingleton<IOpenCodeModelCatalogResolver, NullOpenCodeModelCatalogResolver>();
        context.Services.AddSingleton<IOpenCodeRuntimeStatusStore, InMemoryOpenCodeRuntimeStatusStore>();
        context.Services.AddSingleton<IAcpPlatformConfigurationResolver, AcpPlatformConfigurationResolver>();

        // Registered as a singleton, so one session manager instance serves the whole host, built
        // with the ACPSessionManagerOptions configured above.
        context.Services.AddSingleton<IACPSessionManager, ACPSessionManager>();
        context.Services.AddSingleton<IAIRequestToAcpMapper, AIRequestToAcpMapper>();
        context.Services.AddSingleton<IAcpToAIResponseMapper, AcpToAIResponseMapper>();
        context.Services.AddSingleton<IAIProviderFactory, AIProviderFactory>();
        // Resolving IAIProvider picks the effective default provider name from options and blocks
        // on the factory's task with .Result until it completes; a failure in that task surfaces
        // wrapped in an AggregateException.
        context.Services.AddTransient<IAIProvider>(sp =>
        {
            var factory = sp.GetRequiredService<IAIProviderFactory>();
            var options = sp.GetRequiredService<IOptions<AIProviderOptions>>().Value;
            return factory.GetProviderAsync(options.DefaultProvider.ResolveEffectiveDefaultProvider()).Result;
        });

        context.Services.AddTransient<MonoSpecsConfigParser>();

        // The probe is a singleton while the scanner and spec services around it are transient, so
        // every resolution that asks for a probe shares one instance.
        context.Services.AddSingleton<RepositoryGitProbe>();

        context.Services.AddTransient<RepositoryScanner>();

        context.Services.AddTransient<IMonoSpecsService, MonoSpecsService>();
    }

    /// <summary>
    /// Throws ArgumentNullException for a null collection. The concrete RuntimeEnvironmentResolver
    /// is registered so the scoped wrapper below can take it as its inner resolver.
    /// </summary>
    internal static void AddAgentCliDiscovery(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.AddSingleton<RuntimeEnvironmentResolver>();
        // Replace removes the first registration of IRuntimeEnvironmentResolver, here the
        // library's, and adds this one, so every consumer of the interface gets the scoped wrapper
        // around the concrete resolver.
        services.Replace(ServiceDescriptor.Singleton<IRuntimeEnvironmentResolver>(
            serviceProvider => new ScopedRuntimeEnvironmentResolver(
                serviceProvider.GetRequiredService<RuntimeEnvironmentResolver>())));
        services.AddSingleton<AgentCliLocator>();
        AddLocalBackendEnvironmentToAgentProviders(services);
    }

    private static void AddLocalBackendEnvironmentToAgentProviders(IServiceCollection services)
    {
        // One shared resolver instance is built with true as its last argument. The endpoint and
        // runtime context use GetService, so they are passed as null when nothing registers them.
        services.AddSingleton(serviceProvider => new LocalBackendEnvironmentResolver(
            serviceProvider.GetRequiredService<IRuntimeEnvironmentResolver>(),
            serviceProvider.GetService<ILocalBackendEndpoint>(),
            serviceProvider.GetService<ICalreroRuntimeContext>(),
            serviceProvider.GetRequiredService<ILogger<LocalBackendEnvironmentResolver>>(),
            true));

        // Each agent provider is re-registered after AddTallaTiaLibs so it is built with the local
        // backend resolver; calling these before AddTallaTiaLibs would let the library
        // registrations win.
        ReplaceProviderResolver<ClaudeCodeProvider>(services);
        ReplaceProviderResolver<CodebuddyProvider>(services);
        ReplaceProviderResolver<CodexProvider>(services);
        ReplaceProviderResolver<CopilotProvider>(services);
        ReplaceProviderResolver<DeepAgentsProvider>(services);
        ReplaceProviderResolver<DshProvider>(services);
        ReplaceProviderResolver<GeminiProvider>(services);
        ReplaceProviderResolver<HermesProvider>(services);
        ReplaceProviderResolver<JunieProvider>(services);
        ReplaceProviderResolver<KimiProvider>(services);
        ReplaceProviderResolver<KiroProvider>(services);
        ReplaceProviderResolver<OmpProvider>(services);
        ReplaceProviderResolver<PiProvider>(services);
        ReplaceProviderResolver<TallaTia.Libs.Providers.QoderCli.QoderCliProvider>(services);

        // The OpenCode server host does not use the shared resolver: it gets its own
        // LocalBackendEnvironmentResolver built with false as the last argument.
        services.Replace(ServiceDescriptor.Singleton(serviceProvider =>
            ActivatorUtilities.CreateInstance<OpenCodeStandaloneServerHost>(
                serviceProvider,
                new LocalBackendEnvironmentResolver(
                    serviceProvider.GetRequiredService<IRuntimeEnvironmentResolver>(),
                    serviceProvider.GetService<ILocalBackendEndpoint>(),
                    serviceProvider.GetService<ICalreroRuntimeContext>(),
                    serviceProvider.GetRequiredService<ILogger<LocalBackendEnvironmentResolver>>(),
                    false))));
    }

    /// <summary>
    /// ActivatorUtilities fills TProvider's constructor from the container but uses the given
    /// LocalBackendEnvironmentResolver for the parameter that accepts it. The replacement is always
    /// a singleton, whatever lifetime the library gave TProvider, and if TProvider was not
    /// registered Replace simply adds it.
    /// </summary>
    private static void ReplaceProviderResolver<TProvider>(IServiceCollection services)
        where TProvider : class
    {
        services.Replace(ServiceDescriptor.Singleton(serviceProvider =>
            ActivatorUtilities.CreateInstance<TProvider>(
                serviceProvider,
                serviceProvider.GetRequiredService<LocalBackendEnvironmentResolver>())));
    }

    public override async Task OnApplicationInitializationAsync(ApplicationInitializationContext context)
    {
        // The base module's initialization completes before any of the steps below run.
        await base.OnApplicationInitializationAsync(context);
        
        // 启动时加载提示词
        var promptLoader = context.ServiceProvider.GetRequiredService<IPromptLoader>();
        // Reload runs synchronously, so prompts are loaded before the ownership initializer runs
        // and before initialization finishes.
        promptLoader.Reload();

        // Clean up orphaned owned processes from a previous host session.
        // Awaited so that failures surface at startup instead of
        // fire-and-forget.
        await context.ServiceProvider
            .GetRequiredService<CliProcessOwnershipStartupInitializer>()
            .InitializeAsync(CancellationToken.None)
            .ConfigureAwait(false);

    }
}
