/*
 * Sets up and starts the ASP.NET Core web host as an ABP module. ConfigureServices binds the
 * configuration sections to options classes, adds post-configure and validation steps, and
 * registers JSON, Swagger and CORS settings. OnApplicationInitializationAsync then runs in a fixed
 * order: it logs the database setup, shows the banner, migrates and initializes the stores, and
 * writes the environment manifest. Only after that does it build the HTTP pipeline, which ends in
 * the WebSocket proxy path, the SignalR hub, the controllers and the SPA fallback. The three
 * static helpers only produce text for those startup log lines.
 */
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Cors.Infrastructure;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using CalsaBex.Web.Configuration;
using CalsaBex.Web.Configuration.PostConfigurers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using CalsaBex.Data.EntityFrameworkCore;
using CalsaBex.DomainServices;
using System.Net.WebSockets;
using CalsaBex.Application;
using CalsaBex.Application.Contracts;
using CalsaBex.Application.Contracts.Configuration;
using CalsaBex.Application.Options;
using CalsaBex.ClaudeHelper.AI.Configuration;
using CalsaBex.DebugData;
using CalsaBex.DebugData.Infrastructure;
using CalsaBex.DebugData.Options;
using CalsaBex.DomainServices.Options;
using CalsaBex.HeroExecutionStatistics.Infrastructure;
using CalsaBex.HeroExecutionStatistics.Options;
using CalsaBex.HeroHistoryStorage.Options;
using CalsaBex.MessageStorage.Infrastructure;
using CalsaBex.MessageStorage.Options;
using CalsaBex.Orleans;
using CalsaBex.SignalR;
using CalsaBex.SignalR.Hubs;
using CalsaBex.Web.DoubaoVoice.WebProxy.Handlers;
using CalsaBex.Web.DoubaoVoice.WebProxy.Services;
using CalsaBex.Web.Services;
using CalsaBex.Web.Startup;
using System.Reflection;
using Volo.Abp;
using Volo.Abp.AspNetCore;
using Volo.Abp.AspNetCore.Mvc;
using Volo.Abp.Autofac;
using Volo.Abp.Json.SystemTextJson.JsonConverters;
using Volo.Abp.Modularity;
using Volo.Abp.Swashbuckle;
using VogenSchemaFilterMapVogenTypesInPCode_Models = global::Vogen.SchemaFilterMapVogenTypesInPCode_Models;

namespace CalsaBex.Web
{
    /// <summary>
    /// ABP starts every listed module before this one, so the services they register can be
    /// resolved in the initialization method below.
    /// </summary>
    [DependsOn(
        typeof(AbpAspNetCoreModule),
        typeof(AbpAspNetCoreMvcModule),
        typeof(PCodeSignalRModule),
        typeof(AbpAutofacModule),
        typeof(AbpSwashbuckleModule),
        typeof(PCodeApplicationModule),
        typeof(CalsaBexDomainServiceModule),
        typeof(PCodeDataEntityFrameworkCoreModule),
        typeof(CalsaBexDataEFCoreMigrationsModule),
        typeof(PCodeOrleansWebModule),
        typeof(CalsaBexDebugDataModule)
    )]
    public class PCodeWebModule : AbpModule
    {
        /// <summary>
        /// Only registers services and options; nothing is resolved here, so the bindings and
        /// post-configurers take effect when each options type is first read.
        /// </summary>
        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            var services = context.Services;
            
            // Configure Database options from configuration
            var configuration = context.Services.GetConfiguration();

            // Load database configuration from appsettings
            services.Configure<DatabaseOptions>(configuration.GetSection("Database"));

            // Register post-configure handler to auto-construct connection strings for all shards
            services.AddSingleton<IPostConfigureOptions<DatabaseOptions>, DatabaseConnectionStringPostConfigurer>();

            // Configure Seed Project options (for memory-only seed projects for unauthorized users)
            services.Configure<SeedProjectOptions>(configuration.GetSection("SeedProjects"));

            // The options pipeline runs every Configure step before any PostConfigure step.
            // ApplyProductionOverrides below therefore sees the values already bound from this
            // section, whatever order the calls appear in.
            services.Configure<SessionConcurrencyOptions>(configuration.GetSection("SessionConcurrency"));

            // Apply production overrides after appsettings.Production.json is applied
            services.PostConfigure<SessionConcurrencyOptions>(options =>
            {
                options.ApplyProductionOverrides();
            });

            // Configure Workspace options (new folder structure settings)
            services.Configure<WorkspaceOptions>(configuration.GetSection("Workspace"));

            // Register post-configure handler to expand workspace root path
            services.AddSingleton<IPostConfigureOptions<WorkspaceOptions>, WorkspaceOptionsPostConfigurer>();

            // Configure Container options (container type and settings)
            services.Configure<ContainerOptions>(configuration.GetSection("Container"));

            // ValidateOnStart makes the options system run the registered IValidateOptions
            // validator when the host starts, so a bad App:HeroSettings section stops startup
            // instead of failing on first use.
            services
                .AddOptions<HeroSystemSettingsConfiguration>()
                .Bind(configuration.GetSection("App:HeroSettings"))
                .ValidateOnStart();
            // Registering the validator as a singleton lets the options system find it for this
            // type; ValidateOnStart above decides only when it runs.
            services.AddSingleton<IValidateOptions<HeroSystemSettingsConfiguration>, HeroSystemSettingsConfigurationValidator>();

            // Same pattern as the hero settings: bind App:DocumentSubjectThemes, then check it
            // with the validator below when the host starts.
            services
                .AddOptions<DocumentSubjectThemesConfiguration>()
                .Bind(configuration.GetSection("App:DocumentSubjectThemes"))
                .ValidateOnStart();
            services.AddSingleton<IValidateOptions<DocumentSubjectThemesConfiguration>, DocumentSubjectThemesConfigurationValidator>();

            // Each storage area in this block pairs a section binding with a post-configurer,
            // which runs after binding and can therefore adjust or complete the bound values.
            services.Configure<DebugDatabaseOptions>(configuration.GetSection("DebugDatabase"));
            services.AddSingleton<IPostConfigureOptions<DebugDatabaseOptions>, DebugDatabaseOptionsPostConfigurer>();

            // These two register only a post-configure step and no section binding here, so they
            // run against whatever values the options already hold when first resolved.
            services.AddSingleton<IPostConfigureOptions<CodexSettings>, CodexSettingsPostConfigurer>();
            services.AddSingleton<IPostConfigureOptions<OpenCodeSettings>, OpenCodeSettingsPostConfigurer>();

            services.Configure<MessageStorageOptions>(configuration.GetSection("MessageStorage"));
            services.AddSingleton<IPostConfigureOptions<MessageStorageOptions>, MessageStorageOptionsPostConfigurer>();

            services.Configure<HeroExecutionStatisticsOptions>(configuration.GetSection("HeroExecutionStatistics"));
            services.AddSingleton<IPostConfigureOptions<HeroExecutionStatisticsOptions>, HeroExecutionStatisticsOptionsPostConfigurer>();

            services.Configure<HeroHistoryStorageOptions>(configuration.GetSection("HeroHistoryStorage"));
            services.AddSingleton<IPostConfigureOptions<HeroHistoryStorageOptions>, HeroHistoryStorageOptionsPostConfigurer>();

            // Like the two above, only a post-configure step is added for this options type in
            // this module.
            services.AddSingleton<IPostConfigureOptions<ProposalDescriptionMemoryOptions>, ProposalDescriptionMemoryOptionsPostConfigurer>();

            // Singletons: one shared instance for the whole process, resolved later by the startup
            // code and the controllers.
            services.AddSingleton<KestrelConfigurationReader>();
            services.AddSingleton<StartupBanner>();
            services.AddSingleton<IVersionInfoAppService, VersionInfoService>();
            services.AddSingleton<IEnvironmentInfoAppService, EnvironmentInfoService>();
            services.AddSingleton<IEnvironmentVariableManifestGeneratorService, EnvironmentVariableManifestGeneratorService>();

            // Register Doubao Proxy Components
            // Singleton for managing loaders across requests (maintains Doubao connection stability)
            services.AddSingleton<IDoubaoSessionManager, DoubaoSessionManager>();
            // Singleton handler for WebSocket message proxying
            services.AddSingleton<DoubaoWebSocketHandler>();

            // Adds the authentication and authorization services that UseAuthentication and
            // UseAuthorization need later in the pipeline.
            services.AddAuthentication();
            services.AddAuthorization();
            
            services.AddControllers()
                .AddJsonOptions(options =>
                {
                    // System.Text.Json uses the first converter in this list that can handle a
                    // type, so for enums the order of these two converters matters.
                    options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
                    options.JsonSerializerOptions.Converters.Add(new AbpStringToEnumFactory());
                    // Properties that are null are left out of the JSON responses rather than
                    // written as null.
                    options.JsonSerializerOptions.DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull;
                });

            // Swagger Configuration (ABP.IO Standard)
            services.AddAbpSwaggerGen(options =>
            {
                // A single document named "v1"; the UI endpoint below points at this name's
                // generated JSON.
                options.SwaggerDoc("v1", new() { Title = "Test API", Version = "v1" });
                // Returning true puts every API endpoint into the one document.
                options.DocInclusionPredicate((docName, description) => true);
                // Using the full type name as schema id keeps two types with the same short name
                // in different namespaces from getting the same schema id.
                options.CustomSchemaIds(type => type.FullName);

                // Adds the schema filter imported by the alias above to the generated document.
                options.SchemaFilter<VogenSchemaFilterMapVogenTypesInPCode_Models>();
                
                // Enable Swagger annotations
                options.EnableAnnotations(enableAnnotationsForInheritance: true, enableAnnotationsForPolymorphism: true);
                // HideAbpEndpoints and UserFriendlyEnums are ABP Swagger extensions: the first
                // keeps ABP's own endpoints out of the document, the second changes how enums are
                // shown.
                options.HideAbpEndpoints();
                options.UserFriendlyEnums();
                
                // Include XML comments from all relevant assemblies
                var xmlFiles = new[]
                {
                    Assembly.GetExecutingAssembly().GetName().Name + ".xml",                 // Web
                    "PCode.Application.Contracts.xml",  // Contracts
                    "PCode.Application.xml",            // Application
                    "PCode.Domain.xml",                 // Domain entities
                    "PCode.DomainServices.xml"          // Domain service interfaces and DTOs
                };

                // Files are looked up in the app's base directory, and any file that is missing is
                // skipped. A build without one of these XML files still starts, just without those
                // descriptions.
                foreach (var xmlFile in xmlFiles)
                {
                    var xmlPath = Path.Combine(AppContext.BaseDirectory, xmlFile);
                    if (File.Exists(xmlPath))
                    {
                        options.IncludeXmlComments(xmlPath, includeControllerXmlComments: true);
                    }
                }
            });

            // Add CORS (development origins only; production uses same-origin embedded SPA served by Kestrel)
            services.AddCors(options =>
            {
                // The policy is only registered here; it takes effect only where UseCors names it,
                // which happens in development only.
                options.AddPolicy("AllowFrontend", policy =>
                {
                    // AllowCredentials cannot be combined with any-origin in ASP.NET Core, so the
                    // origins are listed explicitly.
                    policy
                        .WithOrigins(
                            "http://localhost:37599", 
                            "https://localhost:37599"
                        )
                        .AllowAnyHeader()
                        .AllowAnyMethod()
                        .AllowCredentials();
                });
            });
        }

        /// <summary>
        /// Steps run in sequence and each is awaited before the next. The migration and the storage
        /// initializers run before any middleware is added, so a failure in them fails startup
        /// before the app serves requests.
        /// </summary>
        public override async Task OnApplicationInitializationAsync(ApplicationInitializationContext context)
        {
            var app = context.GetApplicationBuilder();
            var env = context.GetEnvironment();
            var logger = context.ServiceProvider.GetRequiredService<ILogger<PCodeWebModule>>();
            // Reading Value runs the section binding and the registered post-configurer for
            // DatabaseOptions the first time.
            var databaseOptions = context.ServiceProvider.GetRequiredService<IOptions<DatabaseOptions>>().Value;
            
            // Log database provider configuration for verification
            var configuration = context.ServiceProvider.GetRequiredService<IConfiguration>();
            // Read from the raw configuration under ConnectionStrings:Default, not from
            // DatabaseOptions, so these log lines show the configured string as written.
            var connectionString = configuration.GetConnectionString("Default");
            
            // Detect and log configuration source
            var provider = GetConfigurationSource(configuration, "Database:Provider");

            // A provider that is neither SQLite nor PostgreSQL matches neither branch, so only the
            // source line below is logged.
            if (databaseOptions.Provider == DatabaseProvider.Sqlite)
            {
                logger.LogInformation("Database Provider: SQLite (default)");
                // The check is a case-insensitive substring test, so "host=db;..." also triggers
                // the warning.
                if (!string.IsNullOrEmpty(connectionString) && connectionString.Contains("Host=", StringComparison.OrdinalIgnoreCase))
                {
                    logger.LogWarning("WARNING: Connection string appears to be for PostgreSQL,\nbut Database:Provider is set to 'sqlite' (default).\n\nThe connection string format 'Host=...' is typically used for PostgreSQL.\nIf you intended to use PostgreSQL, set:\n\n    Database:Provider=postgresql\n\nin your configuration file or via environment variable:\n\n    export Database__Provider=postgresql\n\nTo suppress this warning, explicitly set Database:Provider=sqlite");
                }
                // For "Data Source=app.db;Cache=Shared" this logs "app.db"; for an empty string it
                // logs "unknown".
                var dbPath = ExtractSqliteDbPath(connectionString);
                logger.LogInformation("SQLite Database: {DbPath}", dbPath);
            }
            else if (databaseOptions.Provider == DatabaseProvider.PostgreSQL)
            {
                logger.LogInformation("Database Provider: PostgreSQL (explicitly configured)");
                // For "Host=db1;Port=5432" this logs "db1".
                var host = ExtractPostgreSQLHost(connectionString);
                logger.LogInformation("PostgreSQL Host: {Host}", host);
            }
            logger.LogInformation("Database Provider Source: {Source}", provider);

            // Display startup banner if enabled
            var showStartupBanner = configuration.GetValue<bool>("StartupBanner:Enabled", true);
            // GetValue falls back to true when StartupBanner:Enabled is missing, so the banner
            // shows unless it is turned off.
            if (showStartupBanner)
            {
                try
                {
                    // GetService returns null rather than throwing when the type is not
                    // registered, so a missing banner is skipped.
                    var banner = context.ServiceProvider.GetService<StartupBanner>();
                    if (banner != null)
                    {
                        await banner.DisplayAsync();
                    }
                }
                catch (InvalidOperationException)
                {
                    // InvalidOperationException is rethrown and fails startup; every other
                    // exception from the banner is only logged.
                    throw;
                }
                catch (Exception ex)
                {
                    // Don't fail app startup if banner display fails
                    logger.LogWarning(ex, "Failed to display startup banner");
                }
            }

            // Run database migrations before app starts
            var migrationService = app.ApplicationServices.GetRequiredService<DatabaseMigrationService>();
            // Not wrapped in try/catch: a migration failure propagates and stops startup.
            await migrationService.MigrateAsync();

            // Optional service. Initialization failures are logged and startup continues, and
            // cleanup runs only if initialization succeeded because it is inside the same try
            // block.
            var debugDbInitializer = app.ApplicationServices.GetService<DebugDatabaseSchemaInitializer>();
            if (debugDbInitializer != null)
            {
                try
                {
                    await debugDbInitializer.InitializeAsync();
                    logger.LogInformation("Debug database initialized successfully");

                    // Run retention cleanup after successful init so stale data doesn't accumulate
                    var cleanupService = app.ApplicationServices.GetService<DebugDatabaseCleanupService>();
                    if (cleanupService != null)
                    {
                        // Runs once here at startup.
                        await cleanupService.PerformCleanupAsync();
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Failed to initialize debug database. Debug error capture will be disabled.");
                }
            }

            // These three initializers are optional (GetService), but unlike the debug database
            // they have no try/catch, so an exception from any of them stops startup.
            var messageStorageInitializer = app.ApplicationServices.GetService<MessageStorageStartupInitializer>();
            if (messageStorageInitializer != null)
            {
                await messageStorageInitializer.InitializeAsync();
                logger.LogInformation("Message storage initialized successfully");
            }

            var heroExecutionStatisticsInitializer = app.ApplicationServices.GetService<HeroExecutionStatisticsStartupInitializer>();
            if (heroExecutionStatisticsInitializer != null)
            {
                await heroExecutionStatisticsInitializer.InitializeAsync();
                logger.LogInformation("Hero execution statistics storage initialized successfully");
            }

            // Resolved by its fully qualified name; its namespace has no using directive above.
            var heroHistoryStorageInitializer = app.ApplicationServices.GetService<CalsaBex.HeroHistoryStorage.Infrastructure.HeroHistoryStartupInitializer>();
            if (heroHistoryStorageInitializer != null)
            {
                await heroHistoryStorageInitializer.InitializeAsync();
                logger.LogInformation("Hero history shard storage initialized successfully");
            }

            // Generate environment variable manifest at startup (runtime API source).
            var envManifestGenerator = app.ApplicationServices.GetService<IEnvironmentVariableManifestGeneratorService>();
            // Runs after the storage initializers. Any exception is caught and logged, so startup
            // continues without the manifest.
            if (envManifestGenerator != null)
            {
                try
                {
                    var manifestResult = await envManifestGenerator.GenerateEnvironmentVariableManifestAsync();
                    logger.LogInformation(
                        "Environment manifest ready at startup: {Path} ({Count} variables, v{Version})",
                        manifestResult.OutputPath,
                        manifestResult.VariableCount,
                        manifestResult.ManifestVersion);
                    logger.LogInformation("AppSettings schema generation has been deprecated. Consumers should migrate to /api/schema/environment-manifest.");
                }
                catch (Exception ex)
                {
                    // Non-fatal - /api/schema/environment-manifest will be unavailable but app remains healthy
                    logger.LogError(ex, "Failed to generate environment variable manifest. API endpoint may return stale or missing data.");
                }
            }

            // The order of the middleware below is the request order, so each Use call only sees
            // requests that earlier middleware passes on.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // Added right after the developer exception page and before the rest of the pipeline.
            app.UseExceptionDemystifier();
            // Static files are served before routing, so a request for an existing file is
            // answered here and never reaches the endpoints.
            app.UseStaticFiles();
            
            app.UseRouting();

            // CORS must be between UseRouting and UseEndpoints
            // Only add CORS in development; production is served same-origin from the embedded SPA.
            if (env.IsDevelopment())
            {
                // Uses the development-only origins policy registered in ConfigureServices.
                app.UseCors("AllowFrontend");
            }

            if (env.IsDevelopment())
            {
                // Swagger JSON and UI are exposed only in development; the UI reads the "v1"
                // document defined in ConfigureServices.
                app.UseSwagger();
                app.UseAbpSwaggerUI(options =>
                {
                    options.SwaggerEndpoint("/swagger/v1/swagger.json", "Test API");
                });
            }

            // Placed after routing and CORS and before endpoint execution, so authorization can
            // read the selected endpoint's metadata.
            app.UseAuthentication();
            app.UseAuthorization();

            // Must come before the inline middleware below, because
            // context.WebSockets.IsWebSocketRequest only reports true for upgrade requests once
            // this middleware is in the pipeline.
            app.UseWebSockets();

            // Map Doubao WebSocket endpoint
            app.Use(async (context, next) =>
            {
                // Exact path match, ignoring case. This path is handled entirely here and never
                // reaches the endpoints mapped below.
                if (context.Request.Path.Equals("/api/doubao/ws", StringComparison.OrdinalIgnoreCase))
                {
                    var wsLogger = context.RequestServices.GetRequiredService<ILogger<PCodeWebModule>>();
                    wsLogger.LogInformation("Doubao WebSocket request received. IsWebSocketRequest: {IsWebSocket}", context.WebSockets.IsWebSocketRequest);
                    // The handler is a singleton shared by all connections. The call awaits the
                    // whole WebSocket session, and the response ends when it returns.
                    if (context.WebSockets.IsWebSocketRequest)
                    {
                        var handler = context.RequestServices.GetRequiredService<DoubaoWebSocketHandler>();
                        await handler.HandleAsync(context);
                    }
                    else
                    {
                        wsLogger.LogWarning("Non-WebSocket request to /api/doubao/ws");
                        // A plain HTTP request to the WebSocket path gets 400 with a short text
                        // body instead of falling through to the SPA fallback.
                        context.Response.StatusCode = 400;
                        await context.Response.WriteAsync("Expected WebSocket request");
                    }
                }
                else
                {
                    // Every other path continues down the pipeline unchanged.
                    await next();
                }
            });

            // UseConfiguredEndpoints is ABP's endpoint setup; the routes added here are matched by
            // the UseRouting call above.
            app.UseConfiguredEndpoints(endpoints =>
            {
                endpoints.MapHub<MessageHub>("/hubs/message");
                endpoints.MapControllers();
                // The fallback has the lowest route priority, so any unmatched path, such as a
                // client-side route, is answered with index.html.
                endpoints.MapFallbackToFile("index.html");
            });
        }

        /// <summary>
        /// Helper to determine the source of a configuration value.
        /// Returns 'environment variable', 'configuration file', or 'default'.
        /// </summary>
        private static string GetConfigurationSource(IConfiguration configuration, string key)
        {
            // Check environment variable
            var envKey = key.Replace(":", "__");
            // Checks only the environment variable name, so a non-empty Database__Provider reports
            // "environment variable" whatever its value.
            var envValue = Environment.GetEnvironmentVariable(envKey);
            if (!string.IsNullOrEmpty(envValue))
            {
                return "environment variable";
            }

            // Check configuration file
            var configValue = configuration[key];
            // Exact, case-sensitive comparison against the two literal strings.
            if (configValue == "sqlite" || configValue == "postgresql")
            {
                return "configuration file";
            }

            // Reached when the key is unset or holds any other value.
            return "default";
        }

        /// <summary>
        /// Extracts the host from a PostgreSQL connection string.
        /// E.g., "Host=localhost;Port=65432;..." -> "localhost"
        /// </summary>
        private static string ExtractPostgreSQLHost(string connectionString)
        {
            // A null or empty connection string and a string without a Host key both give
            // "unknown".
            if (string.IsNullOrEmpty(connectionString))
                return "unknown";

            // Case-insensitive, and the captured value runs up to the next semicolon or the end of
            // the string.
            var match = System.Text.RegularExpressions.Regex.Match(connectionString, @"Host=([^;]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : "unknown";
        }

        /// <summary>
        /// Extracts the database file path from a SQLite connection string.
        /// E.g., "Data Source=Codefest2025.db;..." -> "Codefest2025.db"
        /// </summary>
        private static string ExtractSqliteDbPath(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                return "unknown";

            // Needs the exact "Data Source=" form with one space, in any letter case; any other
            // form gives "unknown".
            var match = System.Text.RegularExpressions.Regex.Match(connectionString, @"Data Source=([^;]+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : "unknown";
        }
    }
}
