/*
 * Sets up the web host as an ABP module in two phases. ConfigureServices binds configuration
 * sections to options, adds post-configurers and validators, and registers startup seeders,
 * application services, controllers, gRPC and a CORS policy. OnApplicationInitializationAsync then
 * warms the DLC catalog, logs the effective settings and shows the startup banner. Unless
 * PCodeWebHost:SkipRuntimeInitialization is set, it next runs database migrations and storage
 * initializers. Last, it builds the middleware pipeline. The skip flag is read from configuration
 * in three places, and it supplies the default for the realtime, gRPC and SPA-fallback switches.
 */
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.Extensions.Hosting;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Configuration;
using CalsaBex.ClaudeHelper.AI;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.Data.LinqToDb;
using CalsaBex.Data.Relational;
using CalsaBex.DomainServices;
using CalsaBex.DomainServices.Options;
using CalsaBex.Orleans;
using CalsaBex.Web.Configuration;
using CalsaBex.Web.Configuration.PostConfigurers;
using CalsaBex.Web.DoubaoVoice.WebProxy.Abstractions;
using CalsaBex.Web.DoubaoVoice.WebProxy.Handlers;
using CalsaBex.Web.DoubaoVoice.WebProxy.Services;
using CalsaBex.Web.Controllers;
using CalsaBex.Web.Dlc;
using CalsaBex.Web.GrpcServices;
using CalsaBex.Web.Services;
using CalsaBex.Web.Startup;
namespace CalsaBex.Web;

using CalsaBex.Application;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Options;
using CalsaBex.Dlc;
using CalsaBex.Data.EntityFrameworkCore;
using CalsaBex.SignalR;
using CalsaBex.Telemetry;
using CalsaBex.HttpApi;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using CalsaBex.Application.Services;
using CalsaBex.MessageStorage.Infrastructure;
using CalsaBex.MessageStorage.Options;
using CalsaBex.SignalR.Hubs;
using CalsaBex.HeroHistoryStorage.Infrastructure;
using CalsaBex.HeroHistoryStorage.Options;
using CalsaBex.HeroExecutionStatistics.Infrastructure;
using CalsaBex.HeroExecutionStatistics.Options;
using CalsaBex.HistoricalTimeline.Infrastructure;
using CalsaBex.HistoricalTimeline.Options;
using CalsaBex.QuavazoStatistics.Infrastructure;
using CalsaBex.CalreroInputStorage.Options;
using Volo.Abp;
using Volo.Abp.AspNetCore;
using Volo.Abp.AspNetCore.ExceptionHandling;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Autofac;
using Volo.Abp.Modularity;

/// <summary>
/// PCode Web 層模塊
/// 呈現層，使用 ABP Framework 組織，包含 RESTful API 端點和 Vue.js SPA 靜態檔案服務
/// </summary>
[DependsOn(
    typeof(AbpAspNetCoreModule),
    typeof(AbpAspNetCoreMvcModule),
    typeof(PCodeSignalRModule),
    typeof(AbpAutofacModule),
    typeof(PCodeApplicationModule),
    typeof(CalsaBexDomainServiceModule),
    typeof(CalsaBexDataRelationalModule),
    typeof(CalsaBexDataLinqToDbModule),
    typeof(PCodeDataEntityFrameworkCoreModule),
    typeof(CalsaBexDataEFCoreMigrationsModule),
    typeof(PCodeOrleansWebModule))]
public class PCodeWebModule : AbpModule
{
    /// <summary>
    /// Written to the log during initialization when PCodeWebHost:SkipRuntimeInitialization is
    /// true, in place of running migrations and storage initializers.
    /// </summary>
    public const string RuntimeInitializationDisabledMessage =
        "TallaTia web host runtime initialization disabled for this host instance.";

    /// <summary>
    /// 服務註冊（Autofac）
    /// </summary>
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var services = context.Services;
        var configuration = context.Services.GetConfiguration();
        // A missing key reads as false, so a host runs full initialization unless it opts out.
        // This value decides whether the seeding hosted services below are registered at all.
        var skipRuntimeInitialization = configuration.GetValue<bool>("PCodeWebHost:SkipRuntimeInitialization");

        // Runs before any options are registered, so a configuration the guard rejects stops the
        // host before the container is built.
        LegacyDatabaseConfigurationGuard.ValidateOrThrow(configuration);

        // 配置資料庫選項
        services.Configure<DatabaseOptions>(configuration.GetSection("Database"));

        // 服務器數據路徑配置（Home 路徑），帶驗證
        services.AddOptions<RuntimePathsOptions>()
            .Bind(configuration.GetSection("ServerData"))
            .Validate(
                options =>
                    RuntimePathResolver.TryValidateConfiguredBasePath(options.Home, out _),
                "ServerData:Home must be an absolute path when configured.")
            .ValidateOnStart();

        // Ensure RuntimePathsOptions.Home is always an absolute path, even when the default
        // Options.Create(new RuntimePathsOptions()) path (no ServerData section) is used.
        services.PostConfigure<RuntimePathsOptions>(options =>
        {
            // Runs after every Configure for this type, reading RuntimePaths:BasePath from the
            // captured configuration at the moment the options are first built.
            options.Home = RuntimePathsOptions.ResolveConfiguredHome(
                options.Home,
                configuration["RuntimePaths:BasePath"]);
        });

        // Configure OpenTelemetry telemetry (metrics, traces, logs exporters)
        services.AddCalsaBexBackendTelemetry(configuration, "PCode.Web");

        // Ensure Database.ConnectionStrings.Default + "Path" matches the resolved active data location.
        services.AddSingleton<IPostConfigureOptions<DatabaseOptions>, DatabaseConnectionStringPostConfigurer>();

        // 配置種子項目選項
        services.Configure<SeedProjectOptions>(configuration.GetSection("SeedProjects"));

        // 配置會話並發控制選項
        services.Configure<SessionConcurrencyOptions>(configuration.GetSection("SessionConcurrency"));
        // PostConfigure runs after the section binding, so whatever ApplyProductionOverrides sets
        // takes precedence over the values bound from SessionConcurrency.
        services.PostConfigure<SessionConcurrencyOptions>(options => options.ApplyProductionOverrides());

        // 將日程重置錨點聚合根校驗錯誤映射為 400 Bad Request
        services.Configure<AbpExceptionHttpStatusCodeOptions>(options =>
        {
            // ABP looks up business-exception codes in this map, so each reset-anchor code answers
            // with 400 instead of the status ABP would otherwise pick. A duplicate code just sets
            // the same entry again.
            foreach (var errorCode in ScheduledMessageResetAnchorErrors.All)
            {
                options.ErrorCodeToHttpStatusCodeMappings[errorCode] = HttpStatusCode.BadRequest;
            }
        });

        services.Configure<DlcOptions>(configuration.GetSection("Dlc"));
        services.AddPCodeDlcRuntime();

        // 配置預設任務外掛選項
        services.AddSingleton<IPostConfigureOptions<TaskPresetPluginOptions>, TaskPresetPluginOptionsPostConfigurer>();

        // 配置圖片存储选项
        services.Configure<ImagesStorageOptions>(configuration.GetSection("ImagesStorage"));
        // Each post-configurer registered this way runs after the section binding for its options
        // type, so it can fill or adjust values the section leaves unset.
        services.AddSingleton<IPostConfigureOptions<ImagesStorageOptions>, ImagesStorageOptionsPostConfigurer>();

        // 配置英雄头像外掛选项
        services.Configure<HeroAvatarPluginOptions>(configuration.GetSection("HeroAvatarPlugins"));
        services.AddSingleton<IPostConfigureOptions<HeroAvatarPluginOptions>, HeroAvatarPluginOptionsPostConfigurer>();

        // Configure demo project and browser runtime resource pack selection.
        services.Configure<DemoProjectOptions>(configuration.GetSection("DemoProject"));
        services.AddSingleton<IPostConfigureOptions<DemoProjectOptions>, DemoProjectOptionsPostConfigurer>();

        // 配置語音播報外掛選項
        services.Configure<VoiceReminderPluginOptions>(configuration.GetSection("VoiceReminderPlugins"));
        services.AddSingleton<IPostConfigureOptions<VoiceReminderPluginOptions>, VoiceReminderPluginOptionsPostConfigurer>();
        services.Configure<AdventureContentPluginOptions>(configuration.GetSection(AdventureContentPluginOptions.SectionName));
        services.AddSingleton<IPostConfigureOptions<AdventureContentPluginOptions>, AdventureContentPluginOptionsPostConfigurer>();

        // 配置容器選項
        services.Configure<ContainerOptions>(configuration.GetSection("Container"));

        // Workspace root from the "Workspace" section, overridden by PCODE_WORKSPACE_ROOT.
        services.Configure<WorkspaceOptions>(configuration.GetSection(WorkspaceOptions.SectionName));
        services.AddSingleton<IPostConfigureOptions<WorkspaceOptions>, WorkspaceOptionsPostConfigurer>();

        // 默认英雄预设启动器：在 Web 主机启动时初始化默认英雄和预设
        // Hero must be seeded BEFORE preset catalog because preset materialization requires Hero.IsDefault.
        if (!skipRuntimeInitialization)
        {
            // The generic host starts hosted services in the order they are registered, so this
            // order is what seeds heroes before the preset catalog. A host with the skip flag set
            // registers none of them and seeds nothing.
            services.AddHostedService<HeroAgentCliPresetStartupActivator>();
            services.AddHostedService<HeroPrimaryProfessionPresetStartupActivator>();
            services.AddHostedService<PresetTaskCatalogStartupActivator>();
        }

        // Configure document subject themes decorative catalog with startup validation
        services.AddOptions<DocumentSubjectThemesConfiguration>()
            .Bind(configuration.GetSection("App:DocumentSubjectThemes"))
            .ValidateOnStart();

        // Together with ValidateOnStart above, this validator makes an invalid themes section fail
        // at host start rather than on first use.
        services.AddSingleton<IValidateOptions<DocumentSubjectThemesConfiguration>, DocumentSubjectThemesConfigurationValidator>();

        // 配置 AI Provider（通用）與支援工具
        services.AddSingleton<IPostConfigureOptions<AIProviderOptions>, AIProviderOptionsPostConfigurer>();
        // Each of these post-configurers adjusts its settings type after binding; no Configure
        // call for these types appears in this module.
        services.AddSingleton<IPostConfigureOptions<CodexSettings>, CodexSettingsPostConfigurer>();
        services.AddSingleton<IPostConfigureOptions<OpenCodeSettings>, OpenCodeSettingsPostConfigurer>();

        // Expose the loopback backend endpoint for TallaTia system preferences.
        services.AddSingleton<ILocalBackendEndpoint, ServerAddressesLocalBackendEndpoint>();
        services.AddSingleton<ICalreroRuntimeContext, ServerCalreroRuntimeContext>();

        // 配置訊息存储選項
        services.Configure<MessageStorageOptions>(configuration.GetSection("MessageStorage"));
        services.AddSingleton<IPostConfigureOptions<MessageStorageOptions>, MessageStorageOptionsPostConfigurer>();
        services.AddSingleton<IPostConfigureOptions<ProposalDescriptionMemoryOptions>, ProposalDescriptionMemoryOptionsPostConfigurer>();

        // 配置英雄執行統計給定能力與 shard 存儲路徑
        services.Configure<HeroExecutionStatisticsOptions>(configuration.GetSection("HeroExecutionStatistics"));
        services.AddSingleton<IPostConfigureOptions<HeroExecutionStatisticsOptions>, HeroExecutionStatisticsOptionsPostConfigurer>();

        // 配置英雄歷史查詢 shard 存儲與重建作業
        services.Configure<HeroHistoryStorageOptions>(configuration.GetSection("HeroHistoryStorage"));
        services.AddSingleton<IPostConfigureOptions<HeroHistoryStorageOptions>, HeroHistoryStorageOptionsPostConfigurer>();

        // 配置歷史年代統計索引與導出
        services.Configure<HistoricalTimelineOptions>(configuration.GetSection("HistoricalTimeline"));
        services.AddSingleton<IPostConfigureOptions<HistoricalTimelineOptions>, HistoricalTimelineOptionsPostConfigurer>();

        // 配置 QuavaZo 專案級別統計存儲
        services.Configure<CalsaBex.Application.Contracts.Configuration.QuavazoStatisticsOptions>(
            configuration.GetSection("App:QuavazoStatistics"));
        // The fully qualified name makes the section binding and the post-configurer target the
        // same Application.Contracts options type.
        services.AddSingleton<IPostConfigureOptions<CalsaBex.Application.Contracts.Configuration.QuavazoStatisticsOptions>,
            QuavazoStatisticsOptionsPostConfigurer>();

        // 配置 CalreroInput Storage 存储选项
        services.Configure<CalreroInputStorageOptions>(configuration.GetSection("App:CalreroInputStorage"));
        services.AddSingleton<IPostConfigureOptions<CalreroInputStorageOptions>, CalreroInputStorageOptionsPostConfigurer>();

        // Register startup banner services
        services.AddSingleton<KestrelConfigurationReader>();
        // KestrelConfigurationReader and StartupBanner are singletons resolved during
        // initialization to print the banner.
        services.AddSingleton<StartupBanner>();
        services.AddSingleton<IVersionInfoAppService, VersionInfoService>();
        services.AddSingleton<IEnvironmentInfoAppService, EnvironmentInfoService>();
        services.AddSingleton<IEnvironmentVariableManifestGeneratorService, EnvironmentVariableManifestGeneratorService>();

        // Register system information services
        services.AddTransient<IGitHubCliCommandRunner, GitHubCliCommandRunner>();
        services.AddTransient<IGitHubCliAuthService, GitHubCliAuthService>();
        services.AddTransient<IDlcFeatureAccessService, DlcFeatureAccessService>();
        services.AddTransient<ISystemInfoAppService, SystemInfoAppService>();
        services.AddPCodeGrpcApplicationServices();

        // Register Doubao Voice WebSocket proxy services
        // Using AddTransient to avoid ObjectDisposedException when WebSocket connection ends
        services.AddTransient<IDoubaoWebSocketHandler, DoubaoWebSocketHandler>();
        // The session manager is one shared instance, while IDoubaoWebSocketHandler resolves to a
        // new handler on each request through the transient registration above.
        services.AddSingleton<IDoubaoSessionManager, DoubaoSessionManager>();
        services.AddSingleton<DoubaoWebSocketHandler>();
        services.AddSingleton<IDoubaoRecognitionHotwordComposer, DoubaoRecognitionHotwordComposer>();
        services.Configure<VoiceProxyOptions>(configuration.GetSection(VoiceProxyOptions.SectionName));

        // Register session optimization API service
        services.AddTransient<SessionOptimizationService>();

        // Register path reference parser service for detecting potential file/folder paths in text
        services.AddTransient<IPathReferenceService, PathReferenceService>();

        // 配置認證（MVP 階段佔位符）
        services.AddAuthentication();
        // No authentication scheme is added here; UseAuthentication and UseAuthorization in the
        // pipeline rely on these registrations.
        services.AddAuthorization();

        // 添加控制器（ABP 會自動掃描 HttpApi 項目中的控制器）
        // HTTP API layer should only depend on Application (and Contracts), so web infra services must be injectable directly.
        services.AddPCodeHttpApiControllers();
        // Pairs with UseGrpcWeb and the /grpc endpoint group in the pipeline, which are only added
        // when gRPC endpoints are enabled.
        services.AddPCodeGrpc();

        // CORS policy: restrict to known Vite dev-server origins (dev convenience).
        services.AddCors(options =>
        {
            // The same policy builder is a public static method, so the policy can be built
            // outside the service registration; the pipeline applies it only in Development.
            options.AddPolicy("AllowFrontend", ConfigureFrontendCorsPolicy);
        });
    }

    /// <summary>
    /// 初始化應用程式（配置中間件管道）
    /// </summary>
    public override async Task OnApplicationInitializationAsync(ApplicationInitializationContext context)
    {
        var app = context.GetApplicationBuilder();
        var env = context.GetEnvironment();
        // This logger comes from the root provider and is used for all startup messages below.
        var logger = context.ServiceProvider.GetRequiredService<ILogger<PCodeWebModule>>();
        // Reading Value builds the options, so the section binding and ApplyProductionOverrides
        // have already run and the log below shows the effective policy.
        var sessionConcurrencyOptions = context.ServiceProvider
            .GetRequiredService<IOptions<SessionConcurrencyOptions>>()
            .Value;
        var configuration = context.ServiceProvider.GetRequiredService<IConfiguration>();
        var dlcCatalog = context.ServiceProvider.GetRequiredService<IDlcCatalogService>();
        // Read again from the built configuration, with the same missing-key-means-false rule as
        // in ConfigureServices.
        var skipRuntimeInitialization = configuration.GetValue<bool>("PCodeWebHost:SkipRuntimeInitialization");
        // The DLC catalog is warmed and its snapshot logged before anything else, even on hosts
        // that skip runtime initialization.
        var dlcCatalogSnapshot = await dlcCatalog.WarmupAsync();
        DlcCatalogDiagnostics.LogSnapshot(logger, nameof(PCodeWebModule), dlcCatalogSnapshot);

        logger.LogInformation(
            "Effective session-manager concurrency policy: baselineMaxConcurrentSessions={BaselineMaxConcurrentSessions}, retryBudget={RetryBudget}, baseDelayMs={BaseDelayMs}, backoffMultiplier={BackoffMultiplier}, detailedDiagnostics={DetailedDiagnostics}",
            sessionConcurrencyOptions.ResolveBaselineMaxConcurrentSessions(),
            sessionConcurrencyOptions.SessionManager.ResolveRetryBudget(),
            sessionConcurrencyOptions.SessionManager.ResolveBaseDelayMilliseconds(),
            sessionConcurrencyOptions.SessionManager.ResolveBackoffMultiplier(),
            sessionConcurrencyOptions.SessionManager.EnableDetailedDiagnostics);

        // The same guard runs again on the configuration resolved from the built provider, so a
        // rejected configuration also stops initialization here.
        LegacyDatabaseConfigurationGuard.ValidateOrThrow(configuration);

        // Log database provider and connection info
        var connectionString = configuration.GetConnectionString("Default");
        // The provider name is fixed text, not read from configuration.
        logger.LogInformation("Database Provider: SQLite");
        // ExtractSqliteDbPath reduces ConnectionStrings:Default to its file path, or logs
        // "unknown".
        logger.LogInformation("SQLite Database: {DbPath}", ExtractSqliteDbPath(connectionString));

        // Display startup banner with service information
        var showBanner = configuration.GetValue<bool>("StartupBanner:Enabled", true);
        // GetValue with a default of true means the banner shows unless StartupBanner:Enabled is
        // explicitly false.
        if (showBanner)
        {
            try
            {
                // GetService returns null instead of throwing when StartupBanner is not
                // registered, and the display is then skipped.
                var banner = context.ServiceProvider.GetService<StartupBanner>();
                if (banner != null)
                {
                    await banner.DisplayAsync();
                }
            }
            catch (InvalidOperationException)
            {
                // Re-throw InvalidOperationException as it indicates a critical configuration error (e.g., Kestrel URL validation failure)
                throw;
            }
            catch (Exception ex)
            {
                // Any other banner failure is only logged, so a display problem does not stop the
                // host.
                logger.LogWarning(ex, "Failed to display startup banner");
            }
        }

        // With the flag set, the host skips migrations, the session reset, storage setup and
        // manifest generation, but still builds the pipeline below.
        if (skipRuntimeInitialization)
        {
            logger.LogInformation(RuntimeInitializationDisabledMessage);
        }
        else
        {
            // 正式自動初始化
            var migrationService = app.ApplicationServices.GetRequiredService<DatabaseMigrationService>();
            // Migrations finish before any initializer below runs. An exception here is not
            // caught, so it aborts startup.
            await migrationService.MigrateAsync();
            // A dedicated async scope lets the reset initializer use scoped services, which are
            // disposed when this block ends and before the storage initializers run.
            await using (var startupScope = app.ApplicationServices.CreateAsyncScope())
            {
                var sessionRuntimeStartupResetInitializer =
                    startupScope.ServiceProvider.GetService<SessionRuntimeStartupResetInitializer>();
                // The reset step, like each initializer after it, is optional: if the type is not
                // registered, GetService yields null and both the step and its log line are
                // skipped.
                if (sessionRuntimeStartupResetInitializer is not null)
                {
                    // The candidate and normalized counts come back in the result and are logged
                    // for each process start.
                    var resetResult = await sessionRuntimeStartupResetInitializer.InitializeAsync();
                    logger.LogInformation(
                        "Session runtime state re-based for the new process lifecycle before serving concurrency snapshots. Candidates={CandidateCount}, Normalized={NormalizedCount}",
                        resetResult.CandidateCount,
                        resetResult.NormalizedCount);
                }
            }

            // The storage initializers are resolved from the root provider and awaited one after
            // another in this fixed order. An exception from any of them is not caught and stops
            // startup.
            var messageStorageStartupInitializer = app.ApplicationServices.GetService<MessageStorageStartupInitializer>();
            if (messageStorageStartupInitializer is not null)
            {
                await messageStorageStartupInitializer.InitializeAsync();
                logger.LogInformation("Message storage initialized successfully");
            }

            var heroExecutionStatisticsStartupInitializer = app.ApplicationServices.GetService<HeroExecutionStatisticsStartupInitializer>();
            if (heroExecutionStatisticsStartupInitializer is not null)
            {
                await heroExecutionStatisticsStartupInitializer.InitializeAsync();
                logger.LogInformation("Hero execution statistics storage initialized successfully");
            }

            var heroHistoryStorageStartupInitializer = app.ApplicationServices.GetService<HeroHistoryStartupInitializer>();
            if (heroHistoryStorageStartupInitializer is not null)
            {
                await heroHistoryStorageStartupInitializer.InitializeAsync();
                logger.LogInformation("Hero history shard storage initialized successfully");
            }

            var historicalTimelineStartupInitializer = app.ApplicationServices.GetService<HistoricalTimelineStartupInitializer>();
            if (historicalTimelineStartupInitializer is not null)
            {
                await historicalTimelineStartupInitializer.InitializeAsync();
                logger.LogInformation("Historical timeline shard storage initialized successfully");
            }

            var quavazoStatisticsStartupInitializer =
                app.ApplicationServices.GetService<QuavazoStatisticsStartupInitializer>();

            if (quavazoStatisticsStartupInitializer is not null)
            {
                await quavazoStatisticsStartupInitializer.InitializeAsync();
                logger.LogInformation("QuavaZo statistics storage initialized successfully");
            }

            // The manifest served at /api/Schema/environment-manifest is written from the final
            // configuration; a failure leaves the endpoint without a fresh file but the host starts.
            var environmentManifestGenerator = app.ApplicationServices.GetService<IEnvironmentVariableManifestGeneratorService>();
            if (environmentManifestGenerator is not null)
            {
                try
                {
                    // Unlike the storage initializers, a manifest failure is caught and logged, so
                    // the host still starts.
                    var manifestResult = await environmentManifestGenerator.GenerateEnvironmentVariableManifestAsync();
                    logger.LogInformation(
                        "Environment manifest ready at startup: {Path} ({Count} variables, v{Version})",
                        manifestResult.OutputPath,
                        manifestResult.VariableCount,
                        manifestResult.ManifestVersion);
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Failed to generate the environment variable manifest");
                }
            }
        }

        if (env.IsDevelopment())
        {
            // Added first so it can catch exceptions from every middleware after it, and only in
            // the Development environment.
            app.UseDeveloperExceptionPage();
        }

        app.UseExceptionDemystifier();

        // An explicit setting wins; otherwise realtime endpoints follow the skip flag. For
        // example, skip=true with the key unset gives false, and skip=true with the key set to
        // true gives true.
        var enableRealtimeEndpoints = configuration.GetValue<bool?>("PCodeWebHost:EnableRealtimeEndpoints")
            ?? !skipRuntimeInitialization;

        // Uses the same precedence as the realtime flag, but through a static helper.
        var enableGrpcEndpoints = ResolveEnableGrpcEndpoints(configuration);

        var enableSpaFallback = configuration.GetValue<bool?>("PCodeWebHost:EnableSpaFallback")
            ?? !skipRuntimeInitialization;

        // Unlike the other switches, static files default to on whatever the skip flag says.
        var enableStaticFiles = configuration.GetValue<bool?>("PCodeWebHost:EnableStaticFiles") ?? true;

        if (enableStaticFiles)
        {
            // Placed before UseRouting, so a request for an existing file is answered here without
            // routing or authorization.
            app.UseStaticFiles(CreateStaticFileOptions());
        }

        app.UseRouting();

        // Enable CORS for development
        if (env.IsDevelopment())
        {
            // CORS sits between UseRouting and UseAuthentication, where ASP.NET Core needs it to
            // apply endpoint-aware policies.
            app.UseCors("AllowFrontend");
        }

        app.UseAuthentication();
        app.UseAuthorization();

        if (enableRealtimeEndpoints)
        {
            // Must come before the inline middleware below, which accepts socket requests.
            app.UseWebSockets();

            // Doubao Voice WebSocket endpoint for API Key proxy mode
            app.Use(async (x, next) =>
            {
                // The match is exact apart from letter case, so a path such as /api/doubao/ws/
                // with a trailing slash falls through to the rest of the pipeline.
                if (x.Request.Path.Equals("/api/doubao/ws", StringComparison.OrdinalIgnoreCase))
                {
                    var logger = x.RequestServices.GetRequiredService<ILogger<PCodeWebModule>>();
                    logger.LogInformation(
                        "Doubao WebSocket request received. IsWebSocketRequest: {IsWebSocket}",
                        x.WebSockets.IsWebSocketRequest);

                    // The request's scope provides a new handler each time, and the middleware
                    // does not call next for this path.
                    if (x.WebSockets.IsWebSocketRequest)
                    {
                        var handler = x.RequestServices.GetRequiredService<IDoubaoWebSocketHandler>();
                        await handler.HandleAsync(x);
                    }
                    else
                    {
                        logger.LogWarning("Non-WebSocket request to /api/doubao/ws");
                        // A plain HTTP request to the socket path ends here with 400 and a short
                        // text body.
                        x.Response.StatusCode = 400;
                        await x.Response.WriteAsync("Expected WebSocket request");
                    }
                }
                else
                {
                    // Every other path continues down the pipeline unchanged.
                    await next();
                }
            });
        }

        if (enableGrpcEndpoints)
        {
            // DefaultEnabled lets every mapped gRPC service accept gRPC-Web calls without a
            // per-service opt-in. It must sit between routing and the endpoints.
            app.UseGrpcWeb(new GrpcWebOptions
            {
                DefaultEnabled = true
            });
        }

        // ABP's endpoint setup calls this callback to add the host's own routes.
        app.UseConfiguredEndpoints(endpoints =>
        {
            endpoints.MapControllers();
            if (enableGrpcEndpoints)
            {
                // The group prefix puts every gRPC service under /grpc.
                var grpcGroup = endpoints.MapGroup("/grpc");
                grpcGroup.MapPCodeGrpcServices();
            }
            if (enableRealtimeEndpoints)
            {
                // The SignalR hub is mapped only when realtime endpoints are on, like the socket
                // proxy above.
                endpoints.MapHub<MessageHub>("/hubs/message");
            }

            // SPA 路由降級：非 API 路由請求返回 index.html
            if (enableSpaFallback)
            {
                // The fallback matches only when no other endpoint does, and only for paths
                // without a file extension. A missing /app.js therefore gets a 404 rather than
                // index.html.
                endpoints.MapFallbackToFile("index.html");
            }
        });
    }

    public static void ConfigureFrontendCorsPolicy(CorsPolicyBuilder policy)
    {
        // Both schemes on the same port are allowed. Credentials require explicit origins, since
        // ASP.NET Core does not accept AllowCredentials combined with any-origin. The exposed gRPC
        // headers let a browser client read call status and encoding.
        policy.WithOrigins("http://localhost:37599", "https://localhost:37599")
            .AllowAnyHeader()
            .AllowAnyMethod()
            .WithExposedHeaders(
                "Grpc-Status",
                "Grpc-Message",
                "Grpc-Status-Details-Bin",
                "Grpc-Encoding",
                "Grpc-Accept-Encoding")
            .AllowCredentials();
    }

    public static bool ResolveEnableGrpcEndpoints(IConfiguration configuration)
    {
        // A missing key reads as false, which turns gRPC on unless EnableGrpcEndpoints says
        // otherwise.
        var skipRuntimeInitialization = configuration.GetValue<bool>("PCodeWebHost:SkipRuntimeInitialization");

        // For example, skip=true with EnableGrpcEndpoints unset returns false; skip=false with
        // EnableGrpcEndpoints=false also returns false.
        return configuration.GetValue<bool?>("PCodeWebHost:EnableGrpcEndpoints")
            ?? !skipRuntimeInitialization;
    }

    public static StaticFileOptions CreateStaticFileOptions()
    {
        var contentTypeProvider = new FileExtensionContentTypeProvider();
        // Sets or replaces the .avif entry on the default extension map, so such images are served
        // with an image type instead of being refused as unknown.
        contentTypeProvider.Mappings[".avif"] = "image/avif";

        return new StaticFileOptions
        {
            ContentTypeProvider = contentTypeProvider
        };
    }

    private static string ExtractSqliteDbPath(string connectionString)
    {
        // Null or empty connection strings are reported as "unknown" rather than passed to the
        // regex.
        if (string.IsNullOrEmpty(connectionString))
        {
            return "unknown";
        }

        // Matches the first Data Source key regardless of case and captures up to the next
        // semicolon. For example, "Data Source=/data/app.db;Cache=Shared" captures "/data/app.db".
        var match = System.Text.RegularExpressions.Regex.Match(
            connectionString,
            @"Data Source=([^;]+)",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        // With no match, for example when the string uses "DataSource=" without the space, the
        // result is "unknown". Any spaces or quotes after the equals sign stay in the captured
        // path.
        return match.Success ? match.Groups[1].Value : "unknown";
    }

}
