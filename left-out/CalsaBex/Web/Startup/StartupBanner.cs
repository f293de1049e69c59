using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.DependencyInjection;
using CalsaBex.Data.EntityFrameworkCore;

namespace CalsaBex.Web.Startup;

/// <summary>
/// Displays a formatted startup banner with server information, endpoints, and configuration details.
/// Shows comprehensive server endpoint information from configuration and environment variables,
/// including all additional configuration sources for monitoring and debugging.
/// </summary>
public class StartupBanner
{
    private readonly IWebHostEnvironment _env;
    private readonly IConfiguration _configuration;
    private readonly IServiceProvider _serviceProvider;
    private readonly KestrelConfigurationReader _kestrelReader;

    /// <summary>
    /// Initializes a new instance of the StartupBanner
    /// </summary>
    /// <param name="env">Web host environment interface for accessing environment information</param>
    /// <param name="configuration">Application configuration interface</param>
    /// <param name="serviceProvider">Service provider for dependency injection</param>
    /// <param name="kestrelReader">Kestrel configuration reader for endpoint discovery</param>
    public StartupBanner(IWebHostEnvironment env, IConfiguration configuration, IServiceProvider serviceProvider, KestrelConfigurationReader kestrelReader)
    {
        _env = env;
        _configuration = configuration;
        _serviceProvider = serviceProvider;
        _kestrelReader = kestrelReader;
    }

    /// <summary>
    /// Asynchronously displays the startup banner with all required information.
    /// Enhanced Kestrel configuration reading with comprehensive endpoint detection,
    /// plus configuration sources for monitoring and debugging purposes.
    /// </summary>
    /// <returns>A task representing the asynchronous operation</returns>
    public async Task DisplayAsync()
    {
        // Banner failures must not stop startup, so everything except InvalidOperationException is
        // caught and printed in red.
        try
        {
            PrintBrandBanner();
            
            Console.WriteLine();
            
            // Print server information section with enhanced endpoint discovery
            PrintServerSection();
            
            // Print database configuration section
            PrintDatabaseSection();
            
            // Print Orleans Silo section
            PrintOrleansSection();
            
            // Final startup message
            Console.WriteLine("Application started. Press Ctrl+C to quit.");
            Console.WriteLine();
        }
        catch (InvalidOperationException)
        {
            // Re-throw InvalidOperationException
            throw;
        }
        catch (Exception ex)
        {
            // Fallback for any unexpected errors
            Console.ForegroundColor = ConsoleColor.Red;
            Console.WriteLine($"[Startup Banner Error] {ex.Message}");
            Console.ResetColor();
        }
    }

    /// <summary>
    /// Prints the brand banner with version
    /// </summary>
    private void PrintBrandBanner()
    {
        var banner = @"
  __  __                     ____       __
 |  \/  | ___ _ __  ___     / ___| ___ / _| ___
 | |\/| |/ _ \ '_ \/ __|____\___ \ / _ \ |_ / _ \
 |_|  |_|\___|_| |_|___/    |____/ \___|_|  \___|
";
        
        // Set cyan color for brand banner
        Console.ForegroundColor = ConsoleColor.Cyan;
        Console.Write(banner);
        Console.ResetColor();
        
        // Get application version (reads InformationalVersion from assembly attributes)
        var version = GetApplicationVersion();
        
        // Display version with white color and center alignment
        Console.ForegroundColor = ConsoleColor.White;
        // The fixed indentation roughly centers the version under the ASCII banner; a longer
        // version string will not stay centered.
        Console.WriteLine($"                        {version}");
        Console.ResetColor();
    }

    /// <summary>
    /// Enhanced Kestrel configuration reading with comprehensive endpoint discovery
    /// and formatted display matching the standard format
    /// </summary>
    private void PrintServerSection()
    {
        Console.WriteLine();
        Console.ForegroundColor = ConsoleColor.Cyan;
        Console.WriteLine("[Server Information]");
        Console.ResetColor();

        try
        {
            var endpoints = _kestrelReader.ReadEndpoints();

            // ReadEndpoints always falls back to a default, so this branch is only reached if that
            // contract changes.
            if (endpoints.Count == 0)
            {
                PrintNoEndpointsMessage();
                return;
            }

            // Determine the source label
            var sourceLabel = GetSourceLabel(endpoints[0].ConfigSource);
            Console.WriteLine($"Listening URLs: [{sourceLabel}]");

            // Display each endpoint with formatted output
            foreach (var endpoint in endpoints)
            {
                PrintEndpoint(endpoint);
            }

            Console.WriteLine();
            // The hub path is printed as fixed text and is not read from routing, so it must be
            // kept in step with the hub mapping by hand.
            Console.WriteLine("SignalR Hub: /hubs/message");
        }
        catch (Exception ex)
        {
            PrintErrorMessage(ex);
        }
    }

    /// <summary>
    /// Prints individual endpoint information with formatted alignment
    /// </summary>
    private void PrintEndpoint(EndpointInfo endpoint)
    {
        var displayString = endpoint.GetDisplayString();
        
        // Apply color based on protocol
        if (endpoint.Protocol == "HTTPS")
        {
            Console.ForegroundColor = ConsoleColor.Green;
        }
        else
        {
            Console.ForegroundColor = ConsoleColor.Blue;
        }
        
        Console.WriteLine($"  {displayString}");
        Console.ResetColor();
    }

    /// <summary>
    /// Gets the display label for the configuration source
    /// </summary>
    private string GetSourceLabel(string configSource)
    {
        // "ServerFeature" is never produced by the reader shown here; unknown sources are printed
        // as they are.
        return configSource switch
        {
            "Kestrel" => "Kestrel Config",
            "Urls" => "Urls Config", 
            "Environment" => "Environment",
            "ServerFeature" => "Server Feature",
            "Default" => "Default",
            _ => configSource
        };
    }

    /// <summary>
    /// Prints message when no endpoints are configured
    /// </summary>
    private void PrintNoEndpointsMessage()
    {
        Console.ForegroundColor = ConsoleColor.Yellow;
        Console.WriteLine("Listening URLs: No endpoints configured");
        Console.WriteLine("  Configure using one of following:");
        Console.WriteLine("    - Kestrel:Endpoints in appsettings.yml (recommended)");
        Console.WriteLine("    - Urls key in appsettings.yml");  
        Console.WriteLine("    - ASPNETCORE_URLS environment variable");
        Console.ResetColor();
        
        Console.WriteLine();
        Console.WriteLine("SignalR Hub: /hubs/message");
    }

    /// <summary>
    /// Prints error message when endpoint detection fails
    /// </summary>
    private void PrintErrorMessage(Exception ex)
    {
        Console.ForegroundColor = ConsoleColor.Yellow;
        Console.WriteLine($"Listening URLs: Unable to detect (Error: {ex.Message})");
        Console.ResetColor();
        
        Console.WriteLine();
        Console.WriteLine("SignalR Hub: /hubs/message");
    }

    /// <summary>
    /// Prints the database configuration section showing provider-specific information.
    /// </summary>
    private void PrintDatabaseSection()
    {
        Console.WriteLine();
        Console.ForegroundColor = ConsoleColor.Cyan;
        Console.WriteLine("[Database Configuration]");
        Console.ResetColor();

        try
        {
            // Get DatabaseOptions from DI
            var dbOptions = _serviceProvider.GetService<IOptions<DatabaseOptions>>();
            // GetService returns null instead of throwing when the options type is not registered,
            // so that case gets its own message.
            if (dbOptions == null)
            {
                Console.WriteLine("Database: Unable to load configuration");
                return;
            }

            var provider = dbOptions.Value.Provider;
            var connectionString = _configuration.GetConnectionString("Default");

            // Detect configuration source
            var configSource = GetConfigurationSource("Database:Provider");

            Console.WriteLine($"Provider: {provider}");
            Console.WriteLine($"Source:   {configSource}");

            if (provider == DatabaseProvider.Sqlite)
            {
                var dbPath = ExtractSqliteDbPath(connectionString);
                Console.WriteLine($"Database: {dbPath}");
                
                // Show SQLite production warning
                var environment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");
                // This is an exact, case-sensitive match on the raw variable, so it does not use
                // IWebHostEnvironment and misses "production".
                if (environment == "Production")
                {
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("⚠️  WARNING: Using SQLite in production environment.");
                    Console.WriteLine("   Consider PostgreSQL for better performance and concurrency.");
                    Console.ResetColor();
                }
            }
            else if (provider == DatabaseProvider.PostgreSQL)
            {
                var host = ExtractPostgreSQLHost(connectionString);
                Console.WriteLine($"Host:     {host}");
            }
        }
        catch (Exception ex)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            Console.WriteLine($"Database: Unable to load configuration (Error: {ex.Message})");
            Console.ResetColor();
        }
    }

    /// <summary>
    /// Determines the source of a configuration value.
    /// Priority: Environment Variable > Configuration File > Default
    /// </summary>
    private string GetConfigurationSource(string key)
    {
        // Check environment variable
        var envVar = key.Replace(":", "__");
        // Mirrors the configuration environment-variable convention, e.g. "Database:Provider"
        // becomes "Database__Provider"; any non-empty value counts, whether or not it is valid.
        var envValue = Environment.GetEnvironmentVariable(envVar);
        if (!string.IsNullOrEmpty(envValue))
        {
            return "environment variable";
        }

        // Check if it's from configuration (not default)
        var configValue = _configuration[key];
        // Only the exact lowercase values count as file-configured; "SQLite" in a file is reported
        // as "default".
        if (configValue == "sqlite" || configValue == "postgresql")
        {
            return "configuration file";
        }

        return "default";
    }

    /// <summary>
    /// Extracts PostgreSQL host from connection string.
    /// </summary>
    private string ExtractPostgreSQLHost(string? connectionString)
    {
        if (string.IsNullOrEmpty(connectionString))
        {
            return "unknown";
        }

        // Takes the first "Host=" up to the next ';'. Because there is no boundary check, keys
        // that end in "Host=" can also match.
        var match = Regex.Match(connectionString, @"Host=([^;]+)", RegexOptions.IgnoreCase);
        if (!match.Success)
        {
            return "unknown";
        }

        return match.Groups[1].Value;
    }

    /// <summary>
    /// Extracts SQLite database path from connection string.
    /// </summary>
    private string ExtractSqliteDbPath(string? connectionString)
    {
        if (string.IsNullOrEmpty(connectionString))
        {
            return "unknown";
        }

        // For "Data Source=app.db;Cache=Shared" this gives "app.db". A quoted path that contains
        // ';' is cut at the ';'.
        var match = Regex.Match(connectionString, @"Data Source=([^;]+)", RegexOptions.IgnoreCase);
        if (!match.Success)
        {
            return "unknown";
        }

        return match.Groups[1].Value;
    }

    /// <summary>
    /// Prints the Orleans Silo section showing Orleans distributed system information.
    /// This section displays Orleans-specific configuration and runtime information.
    /// </summary>
    private void PrintOrleansSection()
    {
        // Check if Orleans info should be shown
        var showOrleansInfo = _configuration.GetValue<bool>("StartupBanner:ShowOrleansInfo", true);
        // Defaults to true, so the section is hidden only when the key is explicitly set to false.
        if (!showOrleansInfo)
            return;

        // Try to get Orleans silo information from DI container
        // Use reflection to avoid direct dependency on Orleans assembly
        try
        {
            // The assembly is found by loaded name only; if it has not been loaded yet, the
            // section is skipped without any message.
            var orleansAssembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == "OrleansRuntime");
            
            if (orleansAssembly != null)
            {
                // Get ISiloInfo type from Orleans runtime assembly
                var siloInfoType = orleansAssembly.GetType("Orleans.Runtime.ISiloInfo");
                if (siloInfoType != null)
                {
                    var siloInfo = _serviceProvider.GetService(siloInfoType);
                    // The section header is printed only when the service resolves, so a
                    // configured dashboard URL stays hidden without it.
                    if (siloInfo != null)
                    {
                        Console.WriteLine();
                        Console.ForegroundColor = ConsoleColor.Cyan;
                        Console.WriteLine("[Orleans Silo]");
                        Console.ResetColor();
                        Console.WriteLine($"Status: Started");
                        
                        // Try to get silo information using reflection
                        var siloAddressProperty = siloInfoType.GetProperty("SiloAddress");
                        if (siloAddressProperty != null)
                        {
                            var siloAddress = siloAddressProperty.GetValue(siloInfo);
                            if (siloAddress != null)
                            {
                                Console.WriteLine($"Silo Address: {siloAddress}");
                            }
                        }

                        // Show Dashboard URL
                        var dashboardUrl = _configuration.GetValue<string>("Orleans:DashboardUrl");
                        if (!string.IsNullOrEmpty(dashboardUrl))
                        {
                            Console.ForegroundColor = ConsoleColor.Blue;
                            Console.WriteLine($"Dashboard: {dashboardUrl}");
                            Console.ResetColor();
                        }
                    }
                }
            }
        }
        catch
        {
            // Silently fail if Orleans reflection fails
            // Orleans may not be available or may not be configured
        }
    }

    /// <summary>
    /// 获取应用程序版本号
    /// 优先使用程序集的 InformationalVersion 属性，否则回退到 AssemblyVersion
    /// </summary>
    /// <returns>版本号字符串，以 "v" 开头</returns>
    public static string GetApplicationVersion()
    {
        try
        {
            // GetExecutingAssembly is the assembly holding this class, so the version shown is
            // this web project's, not the entry assembly's.
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();

            // 获取 InformationalVersion
            var infoVersion = assembly
                .GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()
                ?.InformationalVersion;

            if (!string.IsNullOrEmpty(infoVersion))
            {
                // InformationalVersion is shown as-is, so any build metadata suffix such as "+abc"
                // appears in the banner.
                return $"v{infoVersion}";
            }

            // 回退到 AssemblyVersion（纯数字版本号）
            var version = assembly.GetName().Version;
            if (version != null)
            {
                return $"v{version.ToString(4)}";
            }
        }
        catch
        {
            // 忽略异常
        }

        // 默认返回版本号
        return "v1.0.0";
    }
}
