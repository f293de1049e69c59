/*
 * Configures an Orleans silo inside an ABP module and prepares what it needs before it starts.
 * Static helpers turn configuration sections into a timeout policy, sharded SQLite storage options
 * and a silo/gateway endpoint allocation, and they throw AbpException on malformed values so
 * startup stops early. One timeout policy instance feeds the client and silo response timeouts,
 * the grain collection ages and the storage busy timeout. One endpoint allocation feeds the
 * endpoints, the cluster membership and the service container. After the application starts, the
 * git monitoring settings get their initializer, the SQLite database is initialized and the DLC
 * catalog is warmed.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Orleans;
using Orleans.Configuration;
using Orleans.Hosting;
using Orleans.Storage;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Services;
using CalsaBex.Application.SaveMigration;
using CalsaBex.ClaudeHelper;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.DomainServices;
using CalsaBex.Orleans.Grains;
using CalsaBex.Orleans.PostStateActions;
using CalsaBex.Orleans.Storage;
using CalsaBex.Dlc;
using CalsaBex.Telemetry;
using Volo.Abp;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;

namespace CalsaBex.Orleans;

/// <summary>
/// ABP runs the ConfigureServices of the listed modules before this module's, so their
/// registrations already exist here.
/// </summary>
[DependsOn(
    typeof(PCodeClaudeHelperModule),
    typeof(CalsaBex.SignalR.PCodeSignalRModule))]
public class PCodeOrleansWebModule : AbpModule
{
    /// <summary>
    /// Idle age for MessageBucketGrain activations. It is applied last in
    /// ConfigureGrainCollectionOptions, so it wins over any earlier entry for the same type.
    /// </summary>
    internal static readonly TimeSpan MessageBucketGrainCollectionAge = TimeSpan.FromMinutes(10);
    /// <summary>
    /// Idle age applied to every type in LongLivedSingletonGrainTypes. These grains stay activated
    /// up to four hours without calls before Orleans deactivates them.
    /// </summary>
    internal static readonly TimeSpan LongLivedGrainCollectionAge = TimeSpan.FromHours(4);
    internal static readonly Type[] LongLivedSingletonGrainTypes =
    [
        typeof(GlobalCounterGrain),
        typeof(HistoricalTimelineGrain),
        typeof(QuavazoGrain),
        typeof(QuavazoStatisticsGrain),
        typeof(DailyAchievementGrain),
        typeof(GlobalAchievementGrain),
        typeof(HeroRealtimeDashboardGrain),
        typeof(HeroScenarioConfigurationGrain),
        typeof(SystemConfigurationGrain),
        typeof(RecentChangedRepoGrain),
        typeof(SharedCustomAvatarLibraryGrain),
        typeof(TipsCacheGrain),
        typeof(SessionActivityAggregateGrain),
        typeof(ScheduledMessageDispatcherGrain)
    ];

    /// <summary>
    /// When no policy is passed, a default-constructed OrleansTimeoutPolicy supplies the value. The
    /// client side uses the long-running execution timeout rather than the silo default.
    /// </summary>
    internal static void ConfigureClientMessagingTimeout(
        ClientMessagingOptions options,
        OrleansTimeoutPolicy? timeoutPolicy = null)
    {
        options.ResponseTimeout =
            (timeoutPolicy ?? new OrleansTimeoutPolicy()).GetLongRunningExecutionTimeout();
    }

    /// <summary>
    /// The silo side uses the policy's default silo response timeout, which is a separate setting
    /// from the client's long-running timeout.
    /// </summary>
    internal static void ConfigureSiloMessagingTimeout(
        SiloMessagingOptions options,
        OrleansTimeoutPolicy? timeoutPolicy = null)
    {
        options.ResponseTimeout =
            (timeoutPolicy ?? new OrleansTimeoutPolicy()).GetDefaultSiloResponseTimeout();
    }

    internal static void ConfigureGrainCollectionOptions(
        GrainCollectionOptions options,
        OrleansTimeoutPolicy? timeoutPolicy = null)
    {
        // The policy's collection age is both the global default and an explicit per-class entry
        // for the session-backed grains. Per-class entries are keyed by the type's full name.
        var sessionCollectionAge = (timeoutPolicy ?? new OrleansTimeoutPolicy()).GetGrainCollectionAge();
        options.CollectionAge = sessionCollectionAge;
        foreach (var sessionBackedGrainType in new[]
        {
            typeof(SessionGrain).FullName,
            typeof(ClaudeCodeGrain).FullName,
            typeof(CodexGrain).FullName,
            typeof(CodebuddyGrain).FullName,
            typeof(UserPointsGrain).FullName
        })
        {
            // Skips a null or blank full name instead of using it as a dictionary key.
            if (!string.IsNullOrWhiteSpace(sessionBackedGrainType))
            {
                options.ClassSpecificCollectionAge[sessionBackedGrainType] = sessionCollectionAge;
            }
        }

        // The indexer overwrites existing keys. If a type appeared in both lists, the later
        // assignment would decide its age.
        foreach (var longLivedGrainType in LongLivedSingletonGrainTypes)
        {
            options.ClassSpecificCollectionAge[longLivedGrainType.FullName!] =
                LongLivedGrainCollectionAge;
        }

        options.ClassSpecificCollectionAge[typeof(MessageBucketGrain).FullName!] =
            MessageBucketGrainCollectionAge;
    }

    /// <summary>
    /// The timeout policy and the endpoint allocation are built eagerly here. Invalid configuration
    /// therefore throws during service registration, before the host starts.
    /// </summary>
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        base.ConfigureServices(context);

        var configuration = context.Services.GetConfiguration();
        // A missing key reads as false, so the startup tasks are registered unless this flag is
        // explicitly set.
        var skipRuntimeInitialization = configuration.GetValue<bool>("PCodeWebHost:SkipRuntimeInitialization");
        // Built once and captured by every options callback below, so all the timeouts come from
        // the same bound policy.
        var timeoutPolicy = BuildTimeoutPolicy(configuration);

        // Configure Grain Collection
        context.Services.Configure<GrainCollectionOptions>(
            options => ConfigureGrainCollectionOptions(options, timeoutPolicy)
        );

        context.Services.Configure<ClientMessagingOptions>(
            options => ConfigureClientMessagingTimeout(options, timeoutPolicy)
        );

        // Normalize runs inside the validator, so the bounds (buffer at most 65536, debounce at
        // least 10 seconds) are checked on the normalized values. Without ValidateOnStart, the
        // check runs when the options are first resolved.
        context.Services
            .AddOptions<ProjectGitCacheOptions>()
            .Bind(configuration.GetSection(ProjectGitCacheOptions.SectionName))
            .Validate(options =>
            {
                options.Normalize();
                return options.WatcherBufferSize <= 65536
                    && options.WatcherDebounceWindow >= TimeSpan.FromSeconds(10);
            }, "Project Git watcher options are outside supported bounds.");

        // Bound from configuration without validation.
        context.Services
            .AddOptions<SiloGrainWarmupOptions>()
            .Bind(configuration.GetSection("Orleans:StartupWarmup"));
        AddResourceLockOptions(context.Services, configuration);
        context.Services.AddCalsaBexGrainTelemetry();

        context.Services.AddSingleton<ProposalOptimizationArtifactStore>();
        // Both scheduler option objects are default instances and are not bound to configuration.
        context.Services.AddSingleton(new ScheduledPlanSchedulerOptions());
        context.Services.AddSingleton(new ScheduledMessageDispatcherOptions());
        context.Services.AddSingleton<IScheduledMessageSessionGateway, GrainScheduledMessageSessionGateway>();
        context.Services.AddSingleton<IScheduledMessageDispatchRegistrar, GrainScheduledMessageDispatchRegistrar>();
        context.Services.AddPostStateActions();
        context.Services.AddTransient<ProposalOptimizationBundleParser>();
        context.Services.AddTransient<ProposalOptimizationBundleWorkflowService>();
        context.Services.AddSingleton<SubrepoChangeScanner>();
        context.Services.AddSingleton<ScanJob>();
        // One instance is shared as the concrete type and as IProjectGitMonitoringPolicy, here and
        // again in the silo container, so every consumer sees the same object. Replace displaces
        // an earlier registration of the interface.
        var projectGitMonitoringSettings = new ProjectGitMonitoringSettings(null);
        context.Services.AddSingleton(projectGitMonitoringSettings);
        context.Services.Replace(ServiceDescriptor.Singleton<IProjectGitMonitoringPolicy>(projectGitMonitoringSettings));
        context.Services.AddSingleton<ProjectGitWatchStatusStore>();

        // Configure Orleans Storage
        var storageOptions = BuildStorageOptions(configuration, timeoutPolicy);
        // The allocation is computed once and registered as a singleton. Clustering, endpoints and
        // consumers of the result therefore agree on the same address and ports.
        var endpointAllocation = BuildEndpointAllocationResult(configuration);

        // Ensure directories exist
        Directory.CreateDirectory(storageOptions.ShardRootPath);
        context.Services.AddSingleton(endpointAllocation);

        // Configure Orleans Silo
        context.Services.AddOrleans(siloBuilder =>
        {
            // The development cluster's primary silo is this silo's own advertised endpoint, so
            // the silo acts as its own primary.
            siloBuilder
                .UseDevelopmentClustering(options =>
                    ConfigureDevelopmentClusterMembershipOptions(options, endpointAllocation)
                );

            // When the skip flag is set, none of the twelve startup tasks are added, but
            // clustering, endpoints and storage are still configured.
            if (!skipRuntimeInitialization)
            {
                // Every task uses stage 20000, so the stage number imposes no order among them.
                siloBuilder.AddStartupTask<ModelCatalogStartupTask>(stage: 20000);
                siloBuilder.AddStartupTask<HeroProgressionStartupTask>(stage: 20000);
                siloBuilder.AddStartupTask<SecondaryProfessionCatalogStartupTask>(stage: 20000);
                siloBuilder.AddStartupTask<QuavazoGameDriverStartupTask>(stage: 20000);
                siloBuilder.AddStartupTask<ProjectDataVaultStartupTask>(stage: 20000);
                siloBuilder.AddStartupTask<MessageBucketStartupActivationTask>(stage: 20000);
                siloBuilder.AddStartupTask<ProjectGitWarmupStartupTask>(stage: 20000);
                siloBuilder.AddStartupTask<TurboEngineDlcAchievementBootstrapTask>(stage: 20000);
                siloBuilder.AddStartupTask<ScheduledPlanSchedulerStartupTask>(stage: 20000);
                siloBuilder.AddStartupTask<ScheduledMessageDispatcherStartupTask>(stage: 20000);
                // The registry is resolved from the silo's container when the task runs. It is
                // registered in the silo ConfigureServices below.
                siloBuilder.AddStartupTask((services, cancellationToken) => services.GetRequiredService<ProjectScheduledPlanWatcherRegistry>().StartAsync(cancellationToken), stage: 20000);
                siloBuilder.AddStartupTask<SiloGrainWarmupStartupTask>(stage: 20000);
            }

            // Configure<EndpointOptions> and ConfigureEndpoints both draw on the same allocation
            // result, so the advertised address and ports they write agree.
            siloBuilder
                .Configure<ClusterOptions>(options =>
                {
                    // Missing keys fall back to fixed cluster and service identifiers.
                    options.ClusterId = configuration["Orleans:ClusterId"] ?? "pcode-cluster";
                    options.ServiceId = configuration["Orleans:ServiceId"] ?? "pcode-service";
                })
                .Configure<EndpointOptions>(options =>
                    ConfigureEndpointOptions(options, endpointAllocation)
                )
                .ConfigureEndpoints(
                    endpointAllocation.AdvertisedIPAddress,
                    endpointAllocation.SiloPort,
                    endpointAllocation.GatewayPort,
                    endpointAllocation.ListenOnAnyHostAddress)
                .AddActivityPropagation()
                .Configure<SiloMessagingOptions>(
                    options => ConfigureSiloMessagingTimeout(options, timeoutPolicy)
                )
                .ConfigureServices(services =>
                {
                    services.AddSingleton<IExecutorGrainFactory, ExecutorGrainFactory>();
                    services.AddSingleton(projectGitMonitoringSettings);
                    services.Replace(ServiceDescriptor.Singleton<IProjectGitMonitoringPolicy>(projectGitMonitoringSettings));
                    services.AddSingleton<IProjectGitWatcherRegistry, ProjectGitWatcherRegistry>();
                    services.AddSingleton<ProjectScheduledPlanWatcherRegistry>();
                    // The filter is resolved from the container, so the telemetry filter
                    // registered by AddCalsaBexGrainTelemetry is the instance used for incoming
                    // calls.
                    services.AddSingleton<IIncomingGrainCallFilter>(sp => sp.GetRequiredService<GrainTelemetryFilter>());

                    // Transient, so each resolution of ISystemResetTarget yields a new
                    // GrainStateResetTarget.
                    services.AddTransient<ISystemResetTarget, GrainStateResetTarget>();

                    // "Default" is the provider name Orleans uses for grains that name no storage
                    // provider. The values are copied from options built before the silo was
                    // configured.
                    services.AddSqliteGrainStorage("Default", options =>
                    {
                        options.ShardRootPath = storageOptions.ShardRootPath;
                        options.ShardCount = storageOptions.ShardCount;
                        options.UseWalMode = storageOptions.UseWalMode;
                        options.BusyTimeoutMs = storageOptions.BusyTimeoutMs;
                        options.InitializationMaxConcurrency = storageOptions.InitializationMaxConcurrency;
                    });
                });
        });
    }

    /// <summary>
    /// Runs after the host is built. The settings initializer is attached before storage
    /// initialization and DLC warmup.
    /// </summary>
    public override async Task OnPostApplicationInitializationAsync(
        ApplicationInitializationContext context)
    {
        await base.OnPostApplicationInitializationAsync(context);
        var logger = context.ServiceProvider.GetRequiredService<ILogger<PCodeOrleansWebModule>>();

        // The shared git monitoring settings load the saved git-config.yaml monitoring section
        // before the silo's startup tasks ask for them.
        context.ServiceProvider.GetRequiredService<ProjectGitMonitoringSettings>()
            .ConfigureInitializer(context.ServiceProvider.GetRequiredService<IRootServiceProvider>());

        // Initialization only happens when the keyed "Default" storage is the SQLite
        // implementation. Any other implementation is left as is.
        if (context.ServiceProvider.GetRequiredKeyedService<IGrainStorage>("Default") is SqliteGrainStorage sqliteGrainStorage)
        {
            await sqliteGrainStorage.InitializeDatabaseAsync();
        }

        // GetService returns null when no catalog service is registered, and in that case warmup
        // and logging are skipped.
        var dlcCatalogService = context.ServiceProvider.GetService<IDlcCatalogService>();
        if (dlcCatalogService != null)
        {
            var dlcSnapshot = await dlcCatalogService.WarmupAsync();
            DlcCatalogDiagnostics.LogSnapshot(logger, nameof(PCodeOrleansWebModule), dlcSnapshot);
        }
    }

    /// <summary>
    /// ValidateOnStart makes the validator run at host start. TryAddEnumerable keeps a second call
    /// from adding the validator twice.
    /// </summary>
    internal static void AddResourceLockOptions(IServiceCollection services, IConfiguration configuration)
    {
        services.AddOptions<ResourceLockOptions>()
            .Bind(configuration.GetSection("ResourceLocks"))
            .ValidateOnStart();

        services.TryAddEnumerable(
            ServiceDescriptor.Singleton<IValidateOptions<ResourceLockOptions>, Grains.ResourceLock.ResourceLockOptionsValidator>());
    }

    /// <summary>
    /// Binding overwrites only the keys present, so absent settings keep the policy's defaults. All
    /// validation failures are joined with spaces into one exception.
    /// </summary>
    internal static OrleansTimeoutPolicy BuildTimeoutPolicy(IConfiguration configuration)
    {
        var policy = new OrleansTimeoutPolicy();
        configuration.GetSection("Orleans:TimeoutPolicy").Bind(policy);
        var validationResult = new OrleansTimeoutPolicyValidator()
            .Validate(Microsoft.Extensions.Options.Options.DefaultName, policy);
        if (validationResult.Failed)
        {
            throw new AbpException(string.Join(" ", validationResult.Failures));
        }

        return policy;
    }

    internal static OrleansEndpointAllocationResult BuildEndpointAllocationResult(
        IConfiguration configuration,
        OrleansEndpointAllocator? allocator = null)
    {
        // When no allocator is passed, a new OrleansEndpointAllocator is used.
        return (allocator ?? new OrleansEndpointAllocator())
            .Allocate(BuildPortAllocationOptions(configuration));
    }

    /// <summary>
    /// For example, with an empty section the address is loopback, listen-on-any is false and both
    /// ports are null. The last two arguments record whether the address and listen flag were
    /// actually configured, which an explicit default value alone would not show.
    /// </summary>
    internal static OrleansPortAllocationOptions BuildPortAllocationOptions(IConfiguration configuration)
    {
        var endpointSection = configuration.GetSection("Orleans:Networking");
        var advertisedIpAddress = endpointSection["AdvertisedIPAddress"];
        var listenOnAnyHostAddress = endpointSection["ListenOnAnyHostAddress"];
        return new OrleansPortAllocationOptions(
            ParseIPAddress(advertisedIpAddress, "Orleans:Networking:AdvertisedIPAddress"),
            ParseBooleanStrict(
                listenOnAnyHostAddress,
                defaultValue: false,
                "Orleans:Networking:ListenOnAnyHostAddress"),
            ParseOptionalPort(endpointSection["SiloPort"], "Orleans:Networking:SiloPort"),
            ParseOptionalPort(endpointSection["GatewayPort"], "Orleans:Networking:GatewayPort"),
            !string.IsNullOrWhiteSpace(advertisedIpAddress),
            !string.IsNullOrWhiteSpace(listenOnAnyHostAddress));
    }

    /// <summary>
    /// Copies the allocated advertised and listening endpoints into Orleans EndpointOptions.
    /// </summary>
    internal static void ConfigureEndpointOptions(
        EndpointOptions options,
        OrleansEndpointAllocationResult allocationResult)
    {
        options.AdvertisedIPAddress = allocationResult.AdvertisedIPAddress;
        options.SiloPort = allocationResult.SiloPort;
        options.GatewayPort = allocationResult.GatewayPort;
        options.SiloListeningEndpoint = allocationResult.SiloListeningEndpoint;
        options.GatewayListeningEndpoint = allocationResult.GatewayListeningEndpoint;
    }

    internal static void ConfigureDevelopmentClusterMembershipOptions(
        DevelopmentClusterMembershipOptions options,
        OrleansEndpointAllocationResult allocationResult)
    {
        options.PrimarySiloEndpoint = allocationResult.SiloAdvertisedEndpoint;
    }

    /// <summary>
    /// Runs the legacy save migration as a side effect even when a data path is configured, because
    /// the migration is started before the configured path is checked. A relative path resolves
    /// against the process working directory: "data/grains" with working directory /srv/app becomes
    /// /srv/app/data/grains.
    /// </summary>
    internal static SqliteGrainStorageOptions BuildStorageOptions(
        IConfiguration configuration,
        OrleansTimeoutPolicy? timeoutPolicy = null)
    {
        var migration = LegacySaveMigrationStartupTask.Run(configuration, null);
        string configuredDataDir = configuration["Orleans:ShardRootPath"] ?? string.Empty;
        string dataDir = string.IsNullOrWhiteSpace(configuredDataDir)
            ? migration.Layout.ResolveDataPath("orleans", "grains")
            : configuredDataDir;
        string repoRoot = Directory.GetCurrentDirectory();
        dataDir = Path.IsPathRooted(dataDir) ? dataDir : Path.GetFullPath(dataDir, repoRoot);

        // The default is 100 shards. A blank value gives the default, and zero, a negative number
        // or non-numeric text throws.
        var shardCount = ParsePositiveInt(
            configuration["Orleans:ShardCount"],
            defaultValue: 100,
            settingName: "Orleans:ShardCount");

        return new SqliteGrainStorageOptions
        {
            ShardRootPath = dataDir,
            ShardCount = shardCount,
            BusyTimeoutMs = (timeoutPolicy ?? new OrleansTimeoutPolicy()).StorageBusyTimeoutMs,
            UseWalMode = ParseBoolean(configuration["Orleans:UseWalMode"], defaultValue: true),
            InitializationMaxConcurrency = ParsePositiveInt(
                configuration["Orleans:InitializationMaxConcurrency"],
                defaultValue: 8,
                settingName: "Orleans:InitializationMaxConcurrency")
        };
    }

    /// <summary>
    /// Blank input returns the default. Any value that does not parse, or is not above zero, throws
    /// with the setting name in the message.
    /// </summary>
    private static int ParsePositiveInt(string? value, int defaultValue, string settingName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return defaultValue;
        }

        if (!int.TryParse(value, out var parsedValue) || parsedValue <= 0)
        {
            throw new AbpException(
                $"Configuration value '{settingName}' must be a positive integer.");
        }

        return parsedValue;
    }

    /// <summary>
    /// Lenient form: text that is not "true" or "false" (case-insensitive), such as "yes", silently
    /// yields the default instead of throwing.
    /// </summary>
    private static bool ParseBoolean(string? value, bool defaultValue)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return defaultValue;
        }

        return bool.TryParse(value, out var parsedValue) ? parsedValue : defaultValue;
    }

    /// <summary>
    /// Blank means no port was requested and returns null. The accepted range is 0 to 65535
    /// inclusive, and anything outside it or non-numeric throws.
    /// </summary>
    private static int? ParseOptionalPort(string? value, string settingName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        if (!int.TryParse(value, out var parsedValue) || parsedValue is < 0 or > 65535)
        {
            throw new AbpException(
                $"Configuration value '{settingName}' must be between {0} and {65535}.");
        }

        return parsedValue;
    }

    /// <summary>
    /// Unlike ParseBoolean, an unparseable value throws instead of falling back to the default.
    /// </summary>
    private static bool ParseBooleanStrict(string? value, bool defaultValue, string settingName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return defaultValue;
        }

        if (!bool.TryParse(value, out var parsedValue))
        {
            throw new AbpException(
                $"Configuration value '{settingName}' must be 'true' or 'false'.");
        }

        return parsedValue;
    }

    /// <summary>
    /// A blank value gives IPAddress.Loopback, so the silo advertises a local-only address unless
    /// an address is configured.
    /// </summary>
    private static IPAddress ParseIPAddress(string? value, string settingName)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return IPAddress.Loopback;
        }

        if (IPAddress.TryParse(value, out var parsedValue))
        {
            return parsedValue;
        }

        throw new AbpException(
            $"Configuration value '{settingName}' must be a valid IP address.");
    }
}

/// <summary>
/// Orleans startup task that ensures all system-managed vaults exist and logs where each was
/// placed.
/// </summary>
internal sealed class ProjectDataVaultStartupTask : global::Orleans.Runtime.IStartupTask
{
    private readonly ISystemManagedVaultService _systemManagedVaultService;
    private readonly ILogger<ProjectDataVaultStartupTask> _logger;

    public ProjectDataVaultStartupTask(
        ISystemManagedVaultService systemManagedVaultService,
        ILogger<ProjectDataVaultStartupTask> logger)
    {
        _systemManagedVaultService = systemManagedVaultService;
        _logger = logger;
    }

    public async Task Execute(CancellationToken cancellationToken)
    {
        _logger.LogInformation(
            "Running Orleans startup task for system-managed vault initialization");

        // The cancellation token from the silo lifecycle is passed through, so a cancelled start
        // can stop vault creation. Every returned entry is logged with its id and physical path.
        var entries = await _systemManagedVaultService
            .EnsureAllSystemManagedVaultsAsync(cancellationToken);
        foreach (var entry in entries)
        {
            _logger.LogInformation(
                "System-managed vault '{VaultId}' initialized at '{PhysicalPath}'.",
                entry.Id,
                entry.PhysicalPath);
        }
    }
}
