/*
 * Registers the service's OpenTelemetry setup from the "Telemetry" configuration section. The
 * backend method binds that section for injection and registers two telemetry singletons. It then
 * reads its own copy of the options to decide whether tracing and metrics are built at all. Both
 * pipelines share one resource carrying the resolved service name and version, and each picks
 * console and OTLP exporters from the same options. The grain and database methods only add their
 * singletons.
 */
using System.Reflection;
using OpenTelemetry;
using OpenTelemetry.Exporter;
using OpenTelemetry.Metrics;
using OpenTelemetry.Resources;
using OpenTelemetry.Trace;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace CalsaBex.Telemetry;

public static class CalsaBexTelemetryRegistrationExtensions
{
    public static IServiceCollection AddCalsaBexBackendTelemetry(
        this IServiceCollection services,
        IConfiguration configuration,
        string? defaultServiceName = null)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentNullException.ThrowIfNull(configuration);

        services.AddOptions<CalsaBexTelemetryOptions>()
            .Bind(configuration.GetSection("Telemetry"));

        // These singletons and the bound options are registered before the Enabled check, so they
        // stay injectable even when no pipeline is built.
        services.AddSingleton<CalsaBexTelemetryRedactor>();
        services.AddSingleton<CalsaBexAIAgentTelemetry>();

        // This snapshot is read once at registration, so later configuration changes do not add or
        // remove pipelines; a missing section yields a fresh default options instance.
        var options = configuration.GetSection("Telemetry").Get<CalsaBexTelemetryOptions>()
            ?? new CalsaBexTelemetryOptions();
        if (!options.Enabled)
        {
            return services;
        }

        // A configured name wins; otherwise the caller's default, and "CalsaBex.Web" only when
        // neither is given.
        var serviceName = string.IsNullOrWhiteSpace(options.ServiceName)
            ? defaultServiceName ?? "CalsaBex.Web"
            : options.ServiceName;
        // A blank configured version falls back to the entry assembly's version.
        var serviceVersion = string.IsNullOrWhiteSpace(options.ServiceVersion)
            ? ResolveDefaultServiceVersion()
            : options.ServiceVersion;

        // One resource builder feeds both tracing and metrics, so their data carries the same
        // service name and version.
        var resourceBuilder = ResourceBuilder.CreateDefault()
            .AddService(serviceName: serviceName, serviceVersion: serviceVersion);

        var telemetryBuilder = services.AddOpenTelemetry();

        if (options.EnableTracing)
        {
            telemetryBuilder.WithTracing(builder =>
            {
                // Only the sources and meters listed by the options are collected, alongside the
                // ASP.NET Core and HttpClient instrumentation.
                builder
                    .SetResourceBuilder(resourceBuilder)
                    .AddSource(options.GetConfiguredSources().ToArray())
                    .AddAspNetCoreInstrumentation()
                    .AddHttpClientInstrumentation();

                ConfigureTraceExporters(builder, options);
            });
        }

        if (options.EnableMetrics)
        {
            telemetryBuilder.WithMetrics(builder =>
            {
                builder
                    .SetResourceBuilder(resourceBuilder)
                    .AddMeter(options.GetConfiguredMeters().ToArray())
                    .AddAspNetCoreInstrumentation()
                    .AddHttpClientInstrumentation()
                    .AddRuntimeInstrumentation();

                ConfigureMetricExporters(builder, options);
            });
        }

        return services;
    }

    public static IServiceCollection AddCalsaBexGrainTelemetry(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.AddSingleton<GrainTelemetryFilter>();
        return services;
    }

    public static IServiceCollection AddCalsaBexDatabaseTelemetry(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.AddSingleton<DatabaseCommandTelemetryInterceptor>();
        return services;
    }

    /// <summary>
    /// Maps any provider name containing "sqlite" in any letter case to "sqlite", and every other
    /// name, including null or blank, to "unknown"; for example "My.Data.SQLite" gives "sqlite" and
    /// "Data.Postgres" gives "unknown".
    /// </summary>
    internal static string NormalizeProviderName(string? providerName)
    {
        if (string.IsNullOrWhiteSpace(providerName))
        {
            return "unknown";
        }

        if (providerName.Contains("Sqlite", StringComparison.OrdinalIgnoreCase) ||
            providerName.Contains("SQLite", StringComparison.OrdinalIgnoreCase))
        {
            return "sqlite";
        }

        return "unknown";
    }

    /// <summary>
    /// Console and OTLP are independent switches, so either, both or neither exporter may be
    /// attached.
    /// </summary>
    private static void ConfigureTraceExporters(TracerProviderBuilder builder, CalsaBexTelemetryOptions options)
    {
        if (options.Console.Enabled)
        {
            builder.AddConsoleExporter();
        }

        if (options.Otlp.Enabled)
        {
            builder.AddOtlpExporter(exporterOptions =>
            {
                ApplyOtlpOptions(exporterOptions, options.Otlp);
            });
        }
    }

    private static void ConfigureMetricExporters(MeterProviderBuilder builder, CalsaBexTelemetryOptions options)
    {
        if (options.Console.Enabled)
        {
            builder.AddConsoleExporter();
        }

        if (options.Otlp.Enabled)
        {
            builder.AddOtlpExporter(exporterOptions =>
            {
                ApplyOtlpOptions(exporterOptions, options.Otlp);
            });
        }
    }

    private static void ApplyOtlpOptions(OtlpExporterOptions exporterOptions, OtlpTelemetryExporterOptions options)
    {
        // An endpoint that is blank or not an absolute URI is ignored, leaving the exporter's own
        // default endpoint in place.
        if (!string.IsNullOrWhiteSpace(options.Endpoint) && Uri.TryCreate(options.Endpoint, UriKind.Absolute, out var endpoint))
        {
            exporterOptions.Endpoint = endpoint;
        }

        if (!string.IsNullOrWhiteSpace(options.Headers))
        {
            exporterOptions.Headers = options.Headers;
        }

        // Only "http/protobuf" in any letter case selects HTTP; any other value, including null or
        // a misspelling, selects gRPC.
        exporterOptions.Protocol = string.Equals(options.Protocol, "http/protobuf", StringComparison.OrdinalIgnoreCase)
            ? OtlpExportProtocol.HttpProtobuf
            : OtlpExportProtocol.Grpc;
        // Unlike endpoint and headers, which override only when set, the timeout is always copied
        // from the options.
        exporterOptions.TimeoutMilliseconds = options.TimeoutMilliseconds;
    }

    private static string ResolveDefaultServiceVersion()
    {
        // Prefers the entry assembly's informational version, then its assembly version, and gives
        // "unknown" when the entry assembly is null or carries neither.
        return Assembly.GetEntryAssembly()?
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? Assembly.GetEntryAssembly()?.GetName().Version?.ToString()
            ?? "unknown";
    }
}
