/*
 * Settings for the "Telemetry" section, grouped per exporter and per feature in nested classes.
 * With the defaults, telemetry, tracing, metrics, grain telemetry and AI-agent telemetry are on,
 * while both the console and the OTLP exporters stay off until enabled. The two Get methods turn
 * these settings into the source and meter names to listen to. HasAnyExporterEnabled reports
 * whether either exporter is switched on.
 */
using System.Collections.ObjectModel;

namespace CalsaBex.Telemetry;

public class CalsaBexTelemetryOptions
{
    public const string SectionName = "Telemetry";

    public bool Enabled { get; set; } = true;

    public string? ServiceName { get; set; }

    public string? ServiceVersion { get; set; }

    public bool EnableTracing { get; set; } = true;

    public bool EnableMetrics { get; set; } = true;

    public ConsoleTelemetryExporterOptions Console { get; set; } = new();

    public OtlpTelemetryExporterOptions Otlp { get; set; } = new();

    public GrainTelemetryOptions Grains { get; set; } = new();

    public AIAgentTelemetryOptions AIAgent { get; set; } = new();

    public SharedRuntimeTelemetryOptions SharedRuntime { get; set; } = new();

    /// <summary>
    /// With the defaults both exporters are off, so this returns false until Console or Otlp is
    /// enabled.
    /// </summary>
    public bool HasAnyExporterEnabled()
    {
        return Console.Enabled || Otlp.Enabled;
    }

    /// <summary>
    /// Builds a new read-only wrapper on each call, and it always holds just the backend activity
    /// source name.
    /// </summary>
    public IReadOnlyCollection<string> GetConfiguredSources()
    {
        return new ReadOnlyCollection<string>(new[] { CalsaBexTelemetryConstants.ActivitySourceName });
    }

    /// <summary>
    /// The shared library meter is listened to only while IncludeTallatiaLibsMeters is true, which
    /// is the default.
    /// </summary>
    public IReadOnlyCollection<string> GetConfiguredMeters()
    {
        // With the default this returns two names, and one when the flag is false; the wrapper
        // lets callers read the names but not add to them.
        return new ReadOnlyCollection<string>(SharedRuntime.IncludeTallatiaLibsMeters
            ? new[] { CalsaBexTelemetryConstants.MeterName, CalsaBexTelemetryConstants.TallatiaLibsCliAcpPoolMeterName }
            : new[] { CalsaBexTelemetryConstants.MeterName });
    }
}

public class ConsoleTelemetryExporterOptions
{
    public bool Enabled { get; set; }
}

public class OtlpTelemetryExporterOptions
{
    public bool Enabled { get; set; }

    public string? Endpoint { get; set; }

    public string? Headers { get; set; }

    public string Protocol { get; set; } = "grpc";

    public int TimeoutMilliseconds { get; set; } = 10_000;
}

public class GrainTelemetryOptions
{
    public bool Enabled { get; set; } = true;

    public List<string> MonitoredGrainTypes { get; set; } = [];

    public List<string> ExcludedGrainTypes { get; set; } = [];

    public List<string> MonitoredMethods { get; set; } = [];
}

public class AIAgentTelemetryOptions
{
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Trace-id and user dimensions default to off, while the project dimension and user hashing
    /// default to on; UserHashSalt has no default.
    /// </summary>
    public bool ExportTraceIdDimension { get; set; }

    public bool IncludeProjectDimension { get; set; } = true;

    public bool ExportUserDimension { get; set; }

    public bool HashUserDimension { get; set; } = true;

    public string? UserHashSalt { get; set; }
}

public class SharedRuntimeTelemetryOptions
{
    public bool IncludeTallatiaLibsMeters { get; set; } = true;
}
