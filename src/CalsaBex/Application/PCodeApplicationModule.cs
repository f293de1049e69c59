/*
 * Registers the application layer's options, services and background startup work in the
 * dependency injection container, and logs an image runtime probe once the application has
 * started. ABP calls ConfigureServices while the container is being built and
 * OnApplicationInitialization after it is built. A single configuration flag decides whether the
 * startup hosted services are added; the services themselves are registered either way. Several
 * concrete singletons are exposed under more than one interface through forwarding factories, so
 * every consumer shares one instance. Some option sets are checked at host start, and the
 * auto-growth check runs through AreValidAutoGrowthOptions.
 */
using TallaTia.Libs.Core.Process;
using TallaTia.Libs.Imaging;
using TallaTia.Libs.Skills;
using TallaTia.Libs.Skills.Discovery;
using TallaTia.Libs.Skills.OnlineApi;
using CalsaBex.ClaudeHelper;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Providers;
using CalsaBex.ClaudeHelper.AI.BuiltInSkills;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.LicenseClients;
using CalsaBex.Application.Options;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Orleans;
using CalsaBex.Application.Services;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Contracts;
using CalsaBex.Dlc;
using Microsoft.Extensions.Logging;
using Semver;
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text.Json;
using Volo.Abp;
using Volo.Abp.Autofac;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Modularity;
using Volo.Abp.Mapperly;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Validation;

namespace CalsaBex.Application;

/// <summary>
/// PCode.Application 模块定义
/// </summary>
[DependsOn(
    typeof(CalsaBexDomainServiceModule),
    typeof(PCodeClaudeHelperModule),
    typeof(AbpAutofacModule),
    typeof(AbpMapperlyModule))]
public class PCodeApplicationModule : AbpModule
{
    /// <summary>
    /// Runs after the container is built, so services can be resolved here: it creates a logger for
    /// this module and passes it, together with the result of AvifRuntime.Probe, to
    /// AvifRuntimeStartupLog.Log.
    /// </summary>
    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        AvifRuntimeStartupLog.Log(
            context.ServiceProvider.GetRequiredService<ILoggerFactory>().CreateLogger<PCodeApplicationModule>(),
            AvifRuntime.Probe());
    }

    /// <summary>
    /// Only adds registrations and option bindings; nothing is resolved here. The Bind calls read
    /// their configuration sections when the options are first resolved, not at this point.
    /// </summary>
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var configuration = context.Services.GetConfiguration();
        var services = context.Services;
        // GetValue<bool> returns false when the key is missing, so runtime initialization is on by
        // default. When the flag is true, the vault, OpenCode, token monitor, Steam, sponsor
        // achievement and legacy avatar hosted services are left out, and so is the resource limit
        // provider's hosted service.
        var skipRuntimeInitialization = configuration.GetValue<bool>("PCodeWebHost:SkipRuntimeInitialization");

        // Registers the default unnamed client factory plus a named "PromoteImages" client; other
        // named clients are added further down next to the services that use them.
        services.AddHttpClient();
        services.AddHttpClient("PromoteImages");
        services.AddOptions<ModelCatalogOptions>()
            .Bind(configuration.GetSection("ModelCatalog"));
        services.AddOptions<HeroAvatarPluginOptions>()
            .Bind(configuration.GetSection("HeroAvatarPlugins"));
        services.AddOptions<VoiceReminderPluginOptions>()
            .Bind(configuration.GetSection("VoiceReminderPlugins"));
        services.AddOptions<TaskPresetPluginOptions>()
            .Bind(configuration.GetSection("TaskPresetPlugins"));
        services.AddOptions<DlcProgramOptions>()
            .Bind(configuration.GetSection("DlcProgramOptions"));
        services.AddOptions<CalsaBex.Dlc.DlcOptions>()
            .Bind(configuration.GetSection("Dlc"));
        services.AddPCodeDlcRuntime();
        services.AddTallaTiaSkills(options => configuration.GetSection("TallaTia:Skills:OnlineApi").Bind(options));
        // One RecursiveSkillFolderScanner wraps a plain SkillFolderScanner, and both scanner
        // interfaces resolve to it through the forwarding factories below. Registering each
        // interface with its own implementation type instead would create separate instances.
        services.AddSingleton(_ => new RecursiveSkillFolderScanner(new SkillFolderScanner()));
        services.AddSingleton<ISkillFolderScanner>(provider => provider.GetRequiredService<RecursiveSkillFolderScanner>());
        services.AddSingleton<ISkillBaseScanner>(provider => provider.GetRequiredService<RecursiveSkillFolderScanner>());
        // The imaging input limit is 10 * 1024 * 1024 = 10,485,760 bytes.
        services.AddTallaTiaImaging(options => options.MaxInputBytes = 10 * 1024 * 1024);
        services.Configure<BuiltInSkillsOptions>(configuration.GetSection("BuiltInSkills"));
        services.Configure<CalreroTaskCommunityGalleryOptions>(configuration.GetSection("PCode:CalreroTaskCommunityGallery"));
        services.AddMapperlyObjectMapper<PCodeApplicationModule>();

        services.Configure<LicenseOptions>(configuration.GetSection("License"));
        // PostConfigure runs after every Configure for LicenseOptions, so ApplyProductionOverrides
        // sees the values bound from the "License" section and its changes take precedence over
        // them.
        services.PostConfigure<LicenseOptions>(options => options.ApplyProductionOverrides());
        services.AddHttpClient(LicenseServerClient.HttpClientName);
        services.AddSingleton<ILicenseService, LicenseServerClient>();
        services.Configure<PromoteRelayOptions>(configuration.GetSection("Promote"));
        services.Configure<VersionIndexOptions>(configuration.GetSection(VersionIndexOptions.SectionName));
        services.Configure<RssFeedOptions>(configuration.GetSection(RssFeedOptions.SectionName));
        services.Configure<SteamOptions>(configuration.GetSection("Steam"));
        // This post-configurer runs after the "Steam" section binding above, so it can adjust the
        // bound values.
        services.AddSingleton<IPostConfigureOptions<SteamOptions>, SteamOptionsPostConfigurer>();

        services.AddOptions<DesktopStartupOptions>()
            .Bind(configuration.GetSection("DesktopStartupOptions"));
        // ValidateOnStart makes a failure stop host startup instead of surfacing on first use. The
        // ratio check is inclusive: 0 and 1 pass, 1.2 or -0.1 fail.
        services.AddOptions<QuavazoAllocationOptions>()
            .Bind(configuration.GetSection("App:QuavazoAllocation"))
            .ValidateDataAnnotations()
            .Validate(
                options => options.HeroBoundPublicPoolRatio >= 0 && options.HeroBoundPublicPoolRatio <= 1,
                "QuavaZo allocation options must keep HeroBoundPublicPoolRatio within the inclusive [0, 1] range.")
            .ValidateOnStart();
        // The specific error text produced by AreValidAutoGrowthOptions is discarded, so a failure
        // reports only the generic message given here.
        services.AddOptions<QuavazoAutoGrowthOptions>()
            .Bind(configuration.GetSection("App:QuavazoAutoGrowth"))
            .Validate(options => AreValidAutoGrowthOptions(options, out _), "QuavaZo auto-growth options are invalid.")
            .ValidateOnStart();
        services.AddOptions<QuavazoGameDriverConfiguration>()
            .Bind(configuration.GetSection(QuavazoGameDriverConfiguration.SectionName));
        services.AddOptions<HeroBattleReportOptions>()
            .Bind(configuration.GetSection("App:HeroBattleReport"));
        // MaxRangeHours must be at least 1: a configured 0 fails at startup, and 1 passes.
        services.AddOptions<QuavazoStatisticsOptions>()
            .Bind(configuration.GetSection("App:QuavazoStatistics"))
            .ValidateDataAnnotations()
            .Validate(
                options => options.MaxRangeHours >= 1,
                "QuavaZo statistics options must keep MaxRangeHours positive.")
            .ValidateOnStart();
        if (!skipRuntimeInitialization)
        {
            services.AddHostedService<SystemManagedVaultStartupActivator>();
        }

        services.AddTransient<IAchievementReportArchiveReader, AchievementReportArchiveReader>();
        services.AddTransient<IGlobalCounterAppService, GlobalCounterAppService>();
        services.AddTransient<IProjectTextFileService, ProjectTextFileService>();
        services.AddTransient<IProjectPromptLibraryService, ProjectPromptLibraryService>();
        services.AddTransient<IProjectPromptManagementService, ProjectPromptManagementService>();
        services.AddTransient<IHeroBattleReportService, HeroBattleReportService>();
        services.AddSingleton<IScheduledPlanInputFiles, ScheduledPlanInputFileStore>();
        services.AddSingleton<SteamAchievementCatalog>();
        services.AddSingleton<ISteamCredentialProtector, SteamCredentialProtector>();
        services.AddSingleton<ISteamConfigurationStore, SteamConfigurationStore>();
        services.AddHttpClient("SteamWebApi");
        // Built by a factory so the client gets the named "SteamWebApi" HttpClient registered just
        // above, not the default client.
        services.AddSingleton<ISteamWebApiClient>(provider => new SteamWebApiClient(
            provider.GetRequiredService<IHttpClientFactory>().CreateClient("SteamWebApi"),
            provider.GetRequiredService<IOptions<SteamOptions>>(),
            provider.GetRequiredService<ILogger<SteamWebApiClient>>()));
        services.AddSingleton<ISteamPlatformClient, SteamPlatformClient>();
        services.AddSingleton<ISteamAchievementSyncService, SteamAchievementSyncService>();
        services.AddTransient<ISteamAppService, SteamAppService>();
        services.AddTransient<IQuavazoStatisticsReportService, QuavazoStatisticsReportService>();
        services.AddTransient<CalreroInputAppService>();
        services.AddSingleton<CalsaBex.DomainServices.IQuavazoService, QuavazoService>();
        services.AddTransient<CalsaBex.DomainServices.IHeroProgressionService, HeroProgressionService>();
        services.AddTransient<CalsaBex.DomainServices.IHeroHistoryService, HeroHistoryService>();
        services.AddTransient<IRssFeedService, RssFeedService>();
        services.AddTransient<ITipsAppService, TipsAppService>();
        services.AddTransient<IDataAggregationAppService, DataAggregationAppService>();
        services.AddSingleton<IGitDefaultIdentityDetector, GitDefaultIdentityDetector>();
        services.AddSingleton<QuavazoGameDriverStartupInitializer>();
        services.AddTransient<IHeroProgressionPersistenceService, HeroProgressionPersistenceService>();
        services.AddSingleton<HeroAvatarPluginManifestValidator>();
        services.AddSingleton<BundledHeroAvatarPluginProvider>();
        services.AddSingleton<FilesystemHeroAvatarPluginProvider>();
        services.AddSingleton<DlcHeroAvatarPluginProvider>();
        services.AddSingleton<HeroAvatarPluginStateStore>();
        services.AddSingleton<HeroAvatarPluginLoader>();
        services.AddSingleton<IHeroAvatarCatalogService, HeroAvatarCatalogService>();
        services.AddSingleton<IHeroRealtimeDashboardComposer, HeroRealtimeDashboardComposer>();
        services.AddSingleton<VoiceReminderPluginManifestValidator>();
        services.AddSingleton<BundledVoiceReminderPluginProvider>();
        services.AddSingleton<FilesystemVoiceReminderPluginProvider>();
        services.AddSingleton<VoiceReminderPluginLoader>();
        services.AddSingleton<IVoiceReminderCatalogService, VoiceReminderCatalogService>();
        services.AddSingleton<HeroAgentCliPresetValidator>();
        services.AddSingleton<IHeroAgentCliPresetProvider, HeroAgentCliPresetProvider>();
        services.AddSingleton<HeroPrimaryProfessionPresetValidator>();
        services.AddSingleton<IHeroPrimaryProfessionPresetProvider, HeroPrimaryProfessionPresetProvider>();
        services.AddSingleton<IModelCatalogProvider, ModelCatalogProvider>();
        services.AddSingleton<ModelCatalogStartupInitializer>();
        services.AddSingleton<OpenCodeModelCatalogStartupSignal>();
        services.AddSingleton<OpenCodeRuntimeStartupSignal>();
        services.AddSingleton<IOpenCodeModelCatalogResolver, OpenCodeModelCatalogResolver>();
        services.AddSingleton<IOpenCodeRuntimeStatusStore, OpenCodeRuntimeStatusStore>();
        services.AddSingleton<IVsCodeServerRuntimeStatusStore, VsCodeServerRuntimeStatusStore>();
        // TryAdd keeps any TimeProvider registered earlier and falls back to the system clock only
        // when none exists.
        services.TryAddSingleton(TimeProvider.System);
        services.AddSingleton<MagpieServiceConfigurationStore>();
        services.AddSingleton<IMagpieAgentCatalogStore, MagpieAgentCatalogGrainStore>();
        services.AddSingleton<MagpieCatalogFetcher>();
        services.AddSingleton<IMagpieCliInstallChecker, AgentCliMagpieInstallChecker>();
        services.AddSingleton<IMagpieLocalState, MagpieLocalState>();
        services.AddSingleton<MagpieAgentStatusService>();
        services.AddSingleton<MagpieAgentModelCatalogService>();
        services.AddSingleton<MagpieConnectionProbeService>();
        services.AddSingleton<MagpieServiceSettingsService>();
        services.AddSingleton<OmniRouteConfigurationStore>();
        services.AddSingleton<OmniRouteConnectionResolver>();
        services.AddSingleton<OmniRouteModelCatalogService>();
        services.AddSingleton<OmniRouteRuntimeManager>();
        services.AddSingleton<OmniRouteHealthProbeService>();
        services.AddSingleton<IOmniRouteHealthProbe>(provider => provider.GetRequiredService<OmniRouteHealthProbeService>());
        services.AddSingleton<OmniRouteSettingsService>();
        services.AddSingleton<OpenCodeRuntimeCoordinator>();
        services.AddSingleton<OpenCodeRuntimeStartupInitializer>();
        services.AddSingleton<OpenCodeModelCatalogRefreshService>();
        services.AddSingleton<OpenCodeModelCatalogStartupInitializer>();
        services.AddTransient<SessionRuntimeStartupResetInitializer>();
        services.AddSingleton<VsCodeServerSettingsService>();
        services.AddSingleton<IVsCodeServerInstanceAppService, VsCodeServerInstanceAppService>();
        services.AddSingleton<ITokenMonitorUsageReader, TokenMonitorUsageReader>();
        // These static helpers register the HTTP clients the host hub and Magpie readers use; each
        // one runs before its reader's registration.
        TokenMonitorHostHubReader.AddHttpClient(services);
        services.AddSingleton<ITokenMonitorHostHubReader, TokenMonitorHostHubReader>();
        TokenMonitorMagpieReader.AddHttpClient(services);
        services.AddSingleton<ITokenMonitorMagpieReader, TokenMonitorMagpieReader>();
        AddTokenMonitorTokscaleSource(services);
        // The options are read once, while services are being configured. A missing section makes
        // Get return null, which the fallback turns into a default instance. The same instance is
        // registered directly, not through IOptions, and is used both for the database path and by
        // the rates service.
        var tokenMonitorHistoryOptions = configuration.GetSection("TokenMonitor:History").Get<TokenMonitorHistoryOptions>()
            ?? new TokenMonitorHistoryOptions();
        services.AddSingleton(tokenMonitorHistoryOptions);
        // The store is created on first resolve, and only then is its database path worked out
        // from the configuration and the history options.
        services.AddSingleton(_ => new TokenMonitorHistoryStore(
            TokenMonitorHistoryStore.ResolveDatabasePath(configuration, tokenMonitorHistoryOptions)));
        // The rates service receives the store's QueryWindowSeriesAsync method as a delegate, so
        // it reads the store singleton's data. It is given the system clock and the machine's
        // local time zone directly, not from the container.
        services.AddSingleton(provider => new TokenMonitorTimeOfDayRatesService(
            provider.GetRequiredService<TokenMonitorHistoryStore>().QueryWindowSeriesAsync,
            provider.GetRequiredService<TokenMonitorHistoryOptions>(),
            TimeProvider.System,
            TimeZoneInfo.Local));
        services.AddSingleton<ITokenMonitorHistorySink, GrainTokenMonitorHistorySink>();
        // The recorder and the usage monitor are each registered once as concrete types, and their
        // interfaces forward to those instances. The monitor's hosted service below resolves the
        // same instance, so the background loop and the interface consumers share its state.
        services.AddSingleton<TokenMonitorHistoryRecorder>();
        services.AddSingleton<ITokenMonitorHistoryRecorder>(provider =>
            provider.GetRequiredService<TokenMonitorHistoryRecorder>());
        services.AddSingleton<TokenMonitorUsageMonitor>();
        services.AddSingleton<ITokenMonitorUsageMonitor>(provider => provider.GetRequiredService<TokenMonitorUsageMonitor>());
        // Added only when runtime initialization is on; with the skip flag set, none of these
        // background activators run at host start.
        if (!skipRuntimeInitialization)
        {
            services.AddHostedService<OpenCodeRuntimeStartupActivator>();
            services.AddHostedService<OpenCodeModelCatalogStartupActivator>();
            services.AddHostedService(provider => provider.GetRequiredService<TokenMonitorUsageMonitor>());
            services.AddHostedService<SteamAchievementSyncStartupService>();
            services.AddHostedService<DesktopSponsorAchievementBootstrapService>();
            services.AddHostedService<HeroCustomAvatarLegacyFormatStartupActivator>();
        }
        services.AddOptions<CliVersionServiceOptions>();
        services.AddOptions<LocalSkillCommandAdapterOptions>();
        services.AddOptions<PresetTaskRequirementCheckOptions>();
        services.AddSingleton<ICliVersionService, CliVersionService>();
        services.AddSingleton<AgentCliHealthProbeService>();
        services.AddSingleton<ISkillInstallReferenceNormalizer, SkillInstallReferenceNormalizer>();
        services.AddSingleton<ISkillInstallCommandRunner, SkillInstallCommandRunner>();
        services.AddSingleton<IManagedSkillsCommandRunner, ManagedSkillsCommandRunner>();
        services.AddSingleton<ILocalSkillManagedInstallMetadataStore, LocalSkillManagedInstallMetadataStore>();
        services.AddSingleton<ILocalSkillCommandAdapter, LocalSkillCommandAdapter>();
        services.AddTransient<ISessionExportService, SessionExportService>();
        services.AddTransient<IDatabaseCleanupAppService, DatabaseCleanupAppService>();
        services.AddTransient<CalsaBex.Application.Services.ISystemResetAppService, CalsaBex.Application.Services.SystemResetAppService>();
        services.AddTransient<IMessageDatabaseManagementAppService, MessageDatabaseManagementAppService>();
        services.AddTransient<IImageStorageManagementAppService, ImageStorageManagementAppService>();
        services.AddTransient<IFrontendConfigBackgroundSelectionStore, FrontendConfigBackgroundSelectionStore>();
        services.AddTransient<ISessionBackgroundImageAppService, SessionBackgroundImageAppService>();
        services.AddTransient<ISaveManagementAppService, SaveManagementAppService>();
        services.AddSingleton<IPromoteRelayService, PromoteRelayService>();
        services.AddTransient<IChannelVersionService, ChannelVersionService>();
        services.AddTransient<IGitAppService, GitAppService>();
        services.AddTransient<ISessionAppService, SessionAppService>();
        services.AddTransient<PromptValidator>();
        services.AddSingleton<PromptImageBatchGenerationCoordinator>();
        services.AddTransient<IPromptsAppService, PromptsAppService>();
        services.AddTransient<IQuickActionAppService, QuickActionAppService>();
        services.AddTransient<IHistoricalTimelineAppService, HistoricalTimelineAppService>();
        services.AddSingleton<IVaultRegistryStore, VaultRegistryStore>();
        services.AddSingleton<IBuiltInSkillCatalog, BuiltInSkillCatalog>();
        services.AddSingleton<IBuiltInSkillLaunchFolderStager, BuiltInSkillLaunchFolderStager>();
        services.AddSingleton<IBuiltInSkillPreparedPluginFolder, BuiltInSkillPreparedPluginFolder>();
        services.AddSingleton<IUserSkillOverlayFolder, UserSkillOverlayFolder>();
        services.AddSingleton<IHeroBuiltInSkillSettings, HeroBuiltInSkillSettings>();
        services.AddSingleton<IBuiltInSkillLaunchResolver, BuiltInSkillLaunchResolver>();
        services.AddSingleton<IUserSkillBaseStore, UserSkillBaseStore>();
        services.AddSingleton<IUserSkillBaseService, UserSkillBaseService>();
        services.AddSingleton<ISystemManagedVaultService, SystemManagedVaultService>();
        services.AddTransient<IProjectScopedVaultResolver, ProjectScopedVaultResolver>();
        services.AddTransient<IVaultLookup, VaultLookup>();
        services.AddSingleton<FrontendConfigStore>();
        // A single FrontendConfigStore backs IFrontendConfigStore here and the token monitor and
        // Magpie store interfaces further down, so a change written through one interface is
        // visible through the others.
        services.AddSingleton<IFrontendConfigStore>(provider => provider.GetRequiredService<FrontendConfigStore>());
        services.AddSingleton<NotificationRuleReader>();
        services.AddSingleton<INotificationRuleReader>(provider => provider.GetRequiredService<NotificationRuleReader>());
        services.AddSingleton<IAgentCliInteractiveControlResolver, AgentCliInteractiveControlResolver>();
        // Passes the inverse of the skip flag: the provider is always registered, but it is loaded
        // at startup only when runtime initialization is on.
        AddAgentResourceLimitProvider(services, loadAtStartup: !skipRuntimeInitialization);
        services.AddSingleton<IFrontendConfigTokenMonitorStore>(provider => provider.GetRequiredService<FrontendConfigStore>());
        services.AddSingleton<IFrontendConfigMagpieStore>(provider => provider.GetRequiredService<FrontendConfigStore>());
        // TryAdd keeps any project Git monitoring policy registered earlier and adds this one only
        // as a fallback.
        services.TryAddSingleton<IProjectGitMonitoringPolicy, CalsaBex.Orleans.ProjectGitMonitoringSettings>();
        services.AddTransient<IVaultAppService, VaultAppService>();
        services.AddTransient<IFrontendConfigAppService, FrontendConfigAppService>();
        services.AddTransient<ISkillGalleryAppService, SkillGalleryAppService>();
        services.Configure<SkillGalleryOptions>(configuration.GetSection(SkillGalleryOptions.SectionName));
        services.AddOptions<SkillInstallServiceOptions>();
        services.AddSingleton<SkillBaseLockStore>();
        services.AddSingleton<SkillBaseInstaller>();
        services.AddSingleton<ISkillInstallService, SkillInstallService>();
        services.AddTransient<ISkillGalleryOperationsAppService, SkillGalleryOperationsAppService>();
        services.AddSingleton<ISoulMarketplaceCatalogProvider, SoulMarketplaceCatalogProvider>();
        services.AddSingleton<IPresetTaskCatalogProvider, PresetTaskCatalogProvider>();
        services.AddSingleton<IPresetTaskRequirementCheckService, PresetTaskRequirementCheckService>();
        services.AddSingleton<ICalreroTaskSourceRegistry, CalreroTaskSourceRegistry>();
        services.AddSingleton<ICalreroTaskSourceService, CalreroTaskSourceService>();
        services.AddSingleton<ICommunityPresetInstallationStore, CommunityPresetInstallationStore>();
        services.AddSingleton<ICommunityPresetArchiveValidator, CommunityPresetArchiveValidator>();
        services.AddSingleton<ICommunityPresetInstallationService, CommunityPresetInstallationService>();
        services.AddSingleton<ICalreroTaskCommunityGalleryService, CalreroTaskCommunityGalleryService>();
        services.AddTransient<IHeroProviderResolver, HeroProviderResolver>();
        services.AddSingleton<SharedCustomAvatarLibraryYamlStore>();
        services.AddSingleton<HeroAvatarRotationSettingsYamlStore>();
        services.AddSingleton<HeroAvatarAvifRenderer>();
        services.AddSingleton<HeroCustomAvatarLegacyFormatMigrator>();
        services.AddTransient<IHeroCustomAvatarStorageService, HeroCustomAvatarStorageService>();
    }

    /// <summary>
    /// Registers the locator, process runner and reader for the Tokscale source as singletons. It
    /// throws ArgumentNullException when the collection is null.
    /// </summary>
    internal static void AddTokenMonitorTokscaleSource(IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.AddSingleton<TokenMonitorTokscaleLocator>();
        services.AddSingleton<ITokscaleProcessRunner, TokscaleProcessRunner>();
        services.AddSingleton<ITokenMonitorTokscaleReader, TokenMonitorTokscaleReader>();
    }

    /// <summary>
    /// Registers AgentResourceLimitProvider as a singleton and makes ICliResourceLimitProvider
    /// resolve to that same instance. Replace removes the first existing ICliResourceLimitProvider
    /// registration, if there is one, before adding this one, so it overrides a provider registered
    /// earlier.
    /// </summary>
    internal static void AddAgentResourceLimitProvider(
        IServiceCollection services,
        bool loadAtStartup)
    {
        services.AddSingleton<AgentResourceLimitProvider>();
        services.Replace(ServiceDescriptor.Singleton<ICliResourceLimitProvider>(provider =>
            provider.GetRequiredService<AgentResourceLimitProvider>()));
        if (loadAtStartup)
        {
            // The hosted service forwards to the same singleton, so the instance loaded at startup
            // is the one ICliResourceLimitProvider returns.
            services.AddHostedService(provider => provider.GetRequiredService<AgentResourceLimitProvider>());
        }
    }

    /// <summary>
    /// Checks the options in a fixed order and stops at the first failure, setting error to its
    /// message and returning false. error stays null only when it returns true.
    /// </summary>
    private static bool AreValidAutoGrowthOptions(
        QuavazoAutoGrowthOptions? options,
        out string? error)
    {
        error = null;
        if (options is null)
        {
            error = "QuavaZo auto-growth options are required.";
            return false;
        }

        // A threshold of zero or less fails; for example, 0 is rejected and 1 is accepted.
        if (options.PausedThresholdSeconds <= 0)
        {
            error = "QuavaZo auto-growth paused threshold must be positive.";
            return false;
        }

        // A non-positive cap fails here; the final check further narrows it to exactly
        // 100,000,000.
        if (options.DailyCap <= 0)
        {
            error = "QuavaZo auto-growth daily cap must be positive.";
            return false;
        }

        // The required milestone schedule has 13 entries, given in minutes, from 1 to 300.
        int[] expectedMinutes = [1, 2, 5, 10, 20, 30, 45, 60, 90, 120, 180, 240, 300];
        // Null lists are treated as empty, so a missing list fails the length check below instead
        // of throwing.
        var minutes = options.MilestoneMinutes ?? [];
        var rewards = options.MilestoneRewardAmounts ?? [];
        // Both lists must have the same nonzero length. Because the minutes must then match the
        // 13-entry schedule, exactly 13 rewards are needed, one per milestone.
        if (minutes.Count != rewards.Count || minutes.Count == 0)
        {
            error = "QuavaZo auto-growth milestone minutes and rewards must have the same non-zero length.";
            return false;
        }
        // SequenceEqual compares values in order, so the schedule must match entry by entry: a
        // list with 5 and 2 swapped, or one with an extra or missing milestone, fails.
        if (!minutes.SequenceEqual(expectedMinutes))
        {
            error = "QuavaZo auto-growth milestone minutes must match the shipped schedule.";
            return false;
        }
        // Negative rewards are rejected before the sums are checked, so a negative amount cannot
        // offset a larger one to reach the required totals.
        if (rewards.Any(item => item < 0))
        {
            error = "QuavaZo auto-growth milestone rewards cannot be negative.";
            return false;
        }
        // The first ten rewards, for the milestones from 1 to 120 minutes, must add up to exactly
        // 50,000,000; for example, ten rewards of 5,000,000 each pass.
        if (rewards.Take(10).Sum() != 50_000_000L)
        {
            error = "The first ten QuavaZo auto-growth rewards must total 50M.";
            return false;
        }
        // The 13 rewards must total exactly 100,000,000, and DailyCap must equal that total. If
        // the first ten add up to 50,000,000, the rewards at 180, 240 and 300 minutes must supply
        // the other 50,000,000, and a DailyCap of anything other than 100,000,000 fails.
        if (rewards.Sum() != 100_000_000L ||
            rewards.Sum() != options.DailyCap)
        {
            error = "The full QuavaZo auto-growth plan must total the 100M daily cap.";
            return false;
        }

        return true;
    }
}
