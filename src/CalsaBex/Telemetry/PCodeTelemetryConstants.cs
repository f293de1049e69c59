/*
 * Defines the one activity source and the one meter used by the backend, and creates every
 * histogram and counter on that meter once, as static fields shared by the whole process. The
 * activity names label spans for grain calls, database commands, AI requests and agent executions.
 * The instruments record durations in milliseconds and count AI outcomes, tokens, errors, agent
 * lifecycle events and tool outcomes. The source and meter share one name, and that name is what
 * the options class hands out for listeners to subscribe to.
 */
using System.Diagnostics;
using System.Diagnostics.Metrics;
using System.Diagnostics.Tracing;

namespace CalsaBex.Telemetry;

public static class CalsaBexTelemetryConstants
{
    public const string ActivitySourceName = "PCode.Telemetry.Backend";
    public const string MeterName = "PCode.Telemetry.Backend";
    public const string GrainActivityName = "pcode.orleans.grain";
    public const string DatabaseActivityName = "pcode.database.command";
    public const string AiRequestActivityName = "pcode.ai.request";
    public const string AgentActivityName = "pcode.agent.execution";
    /// <summary>
    /// No meter with this name is created here; the name is listed only so the options class can
    /// add it to the meters to listen to.
    /// </summary>
    public const string TallatiaLibsCliAcpPoolMeterName = "TallaTia.Libs.Core.Acp.CliAcpSessionPool";

    /// <summary>
    /// C# runs static field initialisers in textual order, so Meter is assigned before the
    /// instrument fields below call it; moving this pair below them would leave Meter null there.
    /// </summary>
    public static readonly ActivitySource ActivitySource = new(ActivitySourceName);
    public static readonly Meter Meter = new(MeterName);

    public static readonly Histogram<double> GrainDuration =
        Meter.CreateHistogram<double>("pcode.orleans.grain.duration", unit: "ms");

    public static readonly Histogram<double> DatabaseCommandDuration =
        Meter.CreateHistogram<double>("pcode.database.command.duration", unit: "ms");

    public static readonly Counter<long> AiRequestCounter =
        Meter.CreateCounter<long>("pcode.ai.request", description: "Counts AI request terminal outcomes.");

    public static readonly Histogram<double> AiRequestDuration =
        Meter.CreateHistogram<double>("pcode.ai.request.duration", unit: "ms", description: "Measures terminal AI request latency.");

    public static readonly Counter<long> AiTokenCounter =
        Meter.CreateCounter<long>("pcode.ai.token.usage", unit: "{token}", description: "Tracks AI token usage by token type.");

    public static readonly Counter<long> AiErrorCounter =
        Meter.CreateCounter<long>("pcode.ai.error", description: "Counts AI and agent failures by normalized error type.");

    public static readonly Counter<long> AgentLifecycleCounter =
        Meter.CreateCounter<long>("pcode.agent.lifecycle", description: "Counts agent execution lifecycle events.");

    public static readonly Histogram<double> AgentDuration =
        Meter.CreateHistogram<double>("pcode.agent.duration", unit: "ms", description: "Measures terminal agent execution duration.");

    public static readonly Counter<long> AgentToolOutcomeCounter =
        Meter.CreateCounter<long>("pcode.agent.tool.outcome", description: "Counts terminal tool outcomes inside agent executions.");
}
