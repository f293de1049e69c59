/*
 * Prints the console startup banner: colored brand art with the version, then listening endpoints
 * from the Kestrel reader, the SQLite database path after the legacy database guard, and optional
 * Orleans silo details. DisplayAsync runs the sections in that fixed order. Each section catches
 * its own failures and prints a warning instead, except that an InvalidOperationException from the
 * database section passes back out through DisplayAsync to its caller. Any other exception
 * escaping a section ends the banner early with a red error line. The static version helpers are
 * also used by VersionInfoService.
 */
using System.Reflection;
using CalsaBex.Web.Configuration;
using CalsaBex.Web.Services;

namespace CalsaBex.Web.Startup;

/// <summary>
/// 服务器端启动横幅打印类
/// </summary>
public class StartupBanner
{
    private readonly IWebHostEnvironment _env;
    private readonly IConfiguration _configuration;
    private readonly IServiceProvider _serviceProvider;
    private readonly KestrelConfigurationReader _kestrelReader;

    // Brand ASCII art (multi-color gradient effect)
    private static readonly string[] BrandArt = new[]
    {
        "  _   _             _  ____          _",
        " | | | | __ _  __ _(_)/ ___|___   __| | ___",
        " | |_| |/ _` |/ _` | | |   / _ \\ / _` |/ _ \\",
        " |  _  | (_| | (_| | | |__| (_) | (_| |  __/",
        " |_| |_|\\__,_|\\__, |_|\\____\\___/ \\__,_|\\___|",
        "              |___/"
    };

    /// <summary>
    /// One color per BrandArt line, looked up by the same index, so both arrays must keep the same
    /// length; an extra art line would throw IndexOutOfRangeException, which DisplayAsync catches,
    /// cutting the banner short.
    /// </summary>
    private static readonly ConsoleColor[] BrandGradient = new[]
    {
        ConsoleColor.Cyan,
        ConsoleColor.Cyan,
        ConsoleColor.Blue,
        ConsoleColor.Blue,
        ConsoleColor.Magenta,
        ConsoleColor.Magenta
    };

    /// <summary>
    /// 构造函数
    /// </summary>
    public StartupBanner(
        IWebHostEnvironment env,
        IConfiguration configuration,
        IServiceProvider serviceProvider,
        KestrelConfigurationReader kestrelReader)
    {
        _env = env;
        _configuration = configuration;
        _serviceProvider = serviceProvider;
        _kestrelReader = kestrelReader;
    }

    /// <summary>
    /// 打印启动横幅
    /// </summary>
    public async Task DisplayAsync()
    {
        try
        {
            // Print brand banner
            PrintBrandBanner();
            Console.WriteLine();

            // Print server information
            PrintServerSection();

            // Print database connection information
            PrintDatabaseSection();

            // Print Orleans information
            PrintOrleansSection();

            Console.WriteLine("Application started. Press Ctrl+C to quit.");
            Console.WriteLine();
        }
        catch (InvalidOperationException)
        {
            // Any InvalidOperationException raised while printing, not only the guard's, leaves
            // DisplayAsync here and reaches the caller.
            throw;
        }
        catch (Exception ex)
        {
            // A non-critical display failure must not crash the application.
            Console.ForegroundColor = ConsoleColor.Red;
            // Only the message is printed, and every section after the failing one is skipped.
            Console.WriteLine($"[Startup Banner Error] {ex.Message}");
            Console.ResetColor();
        }
    }

    /// <summary>
    /// 打印品牌横幅
    /// </summary>
    private void PrintBrandBanner()
    {
        Console.WriteLine();

        // 打印品牌艺术字（多色渐变）
        for (var i = 0; i < BrandArt.Length; i++)
        {
            Console.ForegroundColor = BrandGradient[i];
            Console.WriteLine(BrandArt[i]);
            Console.ResetColor();
        }

        // 打印应用程序版本
        var brandVersionText = GetApplicationVersion();
        Console.ForegroundColor = ConsoleColor.White;
        Console.WriteLine($"                        {brandVersionText}");
        Console.ResetColor();

        // 打印分隔线
        Console.ForegroundColor = ConsoleColor.DarkGray;
        // The separator is as wide as the longest art line, so it ends flush with the art.
        Console.WriteLine(new string('-', BrandArt.Max(line => line.Length)));
        Console.ResetColor();
    }

    /// <summary>
    /// 打印区段标题
    /// </summary>
    private static void PrintSectionHeading(string title)
    {
        Console.ForegroundColor = ConsoleColor.Cyan;
        Console.WriteLine(title);
        Console.ResetColor();
    }

    /// <summary>
    /// 打印服务端区段
    /// </summary>
    private void PrintServerSection()
    {
        Console.WriteLine();
        PrintSectionHeading("[Server Information]");

        try
        {
            var endpoints = _kestrelReader.ReadEndpoints();

            // With no endpoints the hints and the hub path are printed and the endpoint list is
            // skipped.
            if (endpoints.Count == 0)
            {
                PrintNoEndpointsMessage();
                return;
            }

            // Get config source from first endpoint
            var configSource = endpoints[0].ConfigSource;
            // The label comes from the first endpoint only and is shown for the whole list.
            var sourceLabel = GetSourceLabel(configSource);

            // Print listening URLs with source
            Console.WriteLine($"Listening URLs: [{sourceLabel}]");

            foreach (var endpoint in endpoints)
            {
                PrintEndpoint(endpoint);
            }

            // Print SignalR hub path
            Console.WriteLine();
            Console.WriteLine("SignalR Hub: /hubs/message");
        }
        catch (Exception ex)
        {
            // Catches everything, including InvalidOperationException, so endpoint detection
            // errors never stop startup.
            PrintErrorMessage(ex);
        }
    }

    /// <summary>
    /// 打印单个端点
    /// </summary>
    private void PrintEndpoint(EndpointInfo endpoint)
    {
        var displayString = endpoint.GetDisplayString();

        // 根据协议设置颜色
        if (endpoint.Protocol == "HTTPS")
        {
            // The protocol check is exact and case-sensitive; any other value, including "https",
            // prints blue.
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
    /// 获取配置来源标签
    /// </summary>
    private string GetSourceLabel(string configSource)
    {
        // Known source keys map to display text; any other value, such as "Custom", is shown
        // unchanged.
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
    /// 打印无端点配置消息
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
    /// 打印错误消息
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
    /// 打印数据库配置区段
    /// </summary>
    private void PrintDatabaseSection()
    {
        Console.WriteLine();
        PrintSectionHeading("[Database Configuration]");

        try
        {
            // The guard runs before the connection string is read, so a retired PostgreSQL setting
            // throws InvalidOperationException. That exception is rethrown to DisplayAsync so
            // startup stops.
            LegacyDatabaseConfigurationGuard.ValidateOrThrow(_configuration);

            var connectionString = _configuration.GetConnectionString("Default");
            // Printed as Sqlite without checking, which matches what the guard above lets through:
            // no provider or sqlite.
            Console.WriteLine($"Provider: Sqlite");
            Console.WriteLine($"Database: {ExtractSqliteDbPath(connectionString)}");
        }
        catch (InvalidOperationException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Console.ForegroundColor = ConsoleColor.Yellow;
            // Any other failure only prints a warning, and the banner continues with the Orleans
            // section.
            Console.WriteLine($"Database: Unable to load configuration (Error: {ex.Message})");
            Console.ResetColor();
        }
    }

    /// <summary>
    /// 从 SQLite 连接字符串中提取数据库路径
    /// </summary>
    private string ExtractSqliteDbPath(string connectionString)
    {
        // A null or empty connection string yields "unknown".
        if (string.IsNullOrEmpty(connectionString))
            return "unknown";

        // Takes the text after the first "Data Source=" up to the next semicolon, ignoring case:
        // "Data Source=./x.db;Cache=Shared" gives "./x.db", while "DataSource=./x.db" gives
        // "unknown".
        var match = System.Text.RegularExpressions.Regex.Match(
            connectionString,
            @"Data Source=([^;]+)",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);

        return match.Success ? match.Groups[1].Value : "unknown";
    }

    /// <summary>
    /// 打印 Orleans 区段
    /// </summary>
    private void PrintOrleansSection()
    {
        // Defaults to true when StartupBanner:ShowOrleansInfo is absent.
        var showOrleansInfo = _configuration.GetValue<bool>("StartupBanner:ShowOrleansInfo", defaultValue: true);

        if (!showOrleansInfo)
            return;

        // The bare catch below swallows every exception, so Orleans problems never stop startup
        // and print nothing.
        try
        {
            // 检查是否已配置 Orleans（查找 ISiloInfo 服务）
            var siloHostType = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name == "OrleansRuntime")
                ?.GetType("Orleans.Runtime.ISiloInfo");

            // Null when no endpoint allocation result is registered.
            var orleansEndpointAllocation = _serviceProvider.GetService<CalsaBex.Orleans.OrleansEndpointAllocationResult>();
            var siloInfo = siloHostType != null
                ? _serviceProvider.GetService(siloHostType)
                : null;

            // The section appears when either the runtime interface type was found or an
            // allocation is registered; Status reads Started only when a silo info service
            // resolved, otherwise Configured.
            if (siloHostType != null || orleansEndpointAllocation != null)
            {
                Console.WriteLine();
                PrintSectionHeading("[Orleans Silo]");
                Console.WriteLine($"Status: {(siloInfo != null ? "Started" : "Configured")}");

                if (orleansEndpointAllocation != null)
                {
                    Console.WriteLine($"Silo Endpoint: {orleansEndpointAllocation.SiloAdvertisedEndpoint} (listen: {orleansEndpointAllocation.SiloListeningEndpoint}, source: {orleansEndpointAllocation.DescribeSiloSource()})");
                    Console.WriteLine($"Gateway Endpoint: {orleansEndpointAllocation.GatewayAdvertisedEndpoint} (listen: {orleansEndpointAllocation.GatewayListeningEndpoint}, source: {orleansEndpointAllocation.DescribeGatewaySource()})");
                }

                // 尝试获取 Silo 地址
                if (siloHostType != null && siloInfo != null)
                {
                    // Read through reflection because the type is found only at run time; the line
                    // is printed only when the property exists and its value is non-null.
                    var siloAddressProperty = siloHostType.GetProperty("SiloAddress");
                    if (siloAddressProperty != null)
                    {
                        var siloAddress = siloAddressProperty.GetValue(siloInfo);
                        if (siloAddress != null)
                        {
                            Console.WriteLine($"Runtime Silo Address: {siloAddress}");
                        }
                    }
                }

                // 打印仪表盘链接（如果启用）
                var dashboardUrl = _configuration.GetValue<string>("Orleans:DashboardUrl");
                // Printed only for a non-empty Orleans:DashboardUrl.
                if (!string.IsNullOrEmpty(dashboardUrl))
                {
                    Console.ForegroundColor = ConsoleColor.Blue;
                    Console.WriteLine($"Dashboard: {dashboardUrl}");
                    Console.ResetColor();
                }
            }
        }
        catch
        {
            // Orleans 未配置或无法获取信息 - 静默跳过
        }
    }

    /// <summary>
    /// 获取应用程序版本
    /// </summary>
    public static string GetApplicationVersion()
    {
        // Falls back to "v1.0.0" when no version can be read.
        return TryGetApplicationVersion() ?? "v1.0.0";
    }

    /// <summary>
    /// 尝试获取应用程序版本
    /// </summary>
    public static string? TryGetApplicationVersion()
    {
        try
        {
            // Reads the version from the assembly that contains this class.
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var informationalVersion = assembly
                .GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()
                ?.InformationalVersion;

            if (!string.IsNullOrWhiteSpace(informationalVersion))
            {
                // Adds a "v" prefix unless one is already there, ignoring case: "2.3.1" becomes
                // "v2.3.1", "V2.3.1" is kept as is.
                return informationalVersion.StartsWith("v", StringComparison.OrdinalIgnoreCase)
                    ? informationalVersion
                    : "v" + informationalVersion;
            }

            var assemblyVersion = assembly.GetName().Version;

            if (assemblyVersion != null)
            {
                return "v" + assemblyVersion.ToString(4);
            }
        }
        catch
        {
            // 忽略错误
        }

        // Reached when no version is found or any step throws, leaving the fallback to
        // GetApplicationVersion.
        return null;
    }
}
