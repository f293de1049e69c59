/*
 * An Orleans incoming-call filter that wraps selected grain calls in a span and a duration
 * histogram. Invoke takes the type and method names from the call context and passes them, with
 * the context's continuation, to InvokeCoreAsync. InvokeCoreAsync asks ShouldMonitor, then either
 * just forwards the call or times it, marking failures as errors and rethrowing them.
 */
using Microsoft.Extensions.Options;
using Orleans;
using System.Diagnostics;

namespace CalsaBex.Telemetry;

public sealed class GrainTelemetryFilter(IOptionsMonitor<CalsaBexTelemetryOptions> optionsMonitor) : IIncomingGrainCallFilter
{
    private readonly IOptionsMonitor<CalsaBexTelemetryOptions> _optionsMonitor = optionsMonitor;

    /// <summary>
    /// Falls back from the grain's runtime type to the interface method and then to "unknown", so
    /// tags are never null.
    /// </summary>
    public Task Invoke(IIncomingGrainCallContext context)
    {
        var grainType = context.Grain?.GetType().Name ?? context.InterfaceMethod?.DeclaringType?.Name ?? "unknown";
        var methodName = context.InterfaceMethod?.Name ?? context.ImplementationMethod?.Name ?? "unknown";
        return InvokeCoreAsync(grainType, methodName, context.Invoke);
    }

    /// <summary>
    /// It is public and needs no call context, so it can run with a plain delegate as the
    /// continuation.
    /// </summary>
    public async Task InvokeCoreAsync(string grainType, string methodName, Func<Task> next)
    {
        var options = _optionsMonitor.CurrentValue;
        if (!ShouldMonitor(grainType, methodName, options))
        {
            await next();
            return;
        }

        var startedAt = Stopwatch.GetTimestamp();
        // The tag list for the ok case is built up front; the failure path builds its own with
        // status "error".
        var tags = CreateTagList(grainType, methodName);

        // The using disposes the span when the method exits, whether the call succeeded or was
        // rethrown.
        using var activity = CalsaBexTelemetryConstants.ActivitySource.StartActivity(
            "calsabex.orleans.grain",
            ActivityKind.Internal);

        activity?.SetTag("calsabex.grain.type", grainType);
        activity?.SetTag("calsabex.grain.method", methodName);

        try
        {
            await next();
            activity?.SetStatus(ActivityStatusCode.Ok);
            CalsaBexTelemetryConstants.GrainDuration.Record(GetElapsedMilliseconds(startedAt), in tags);
        }
        catch (Exception exception)
        {
            activity?.SetTag("exception.type", exception.GetType().FullName);
            activity?.SetStatus(ActivityStatusCode.Error, exception.Message);
            CalsaBexTelemetryConstants.GrainDuration.Record(GetElapsedMilliseconds(startedAt), CreateTagList(grainType, methodName, "error"));
            throw;
        }
    }

    public static bool ShouldMonitor(string grainType, string methodName, CalsaBexTelemetryOptions options)
    {
        if (!options.Enabled || !options.Grains.Enabled)
            return false;

        // Exclusions are checked first and win. With excluded "Cache*" and monitored "*",
        // CacheGrain is not monitored.
        if (options.Grains.ExcludedGrainTypes.Any(pattern => MatchesPattern(grainType, pattern)))
            return false;

        // An empty list means every grain type or method. The type and the method must both pass.
        var includeGrain = options.Grains.MonitoredGrainTypes.Count == 0
            || options.Grains.MonitoredGrainTypes.Any(pattern => MatchesPattern(grainType, pattern));
        var includeMethod = options.Grains.MonitoredMethods.Count == 0
            || options.Grains.MonitoredMethods.Any(pattern => MatchesPattern(methodName, pattern));

        return includeGrain && includeMethod;
    }

    private static TagList CreateTagList(string grainType, string methodName, string? status = null)
        => new()
        {
            { "calsabex.grain.type", grainType },
            { "calsabex.grain.method", methodName },
            { "calsabex.execution.status", status ?? "ok" }
        };

    /// <summary>
    /// A blank pattern never matches and "*" matches everything. A trailing "*" makes a
    /// case-insensitive prefix match; anything else is a case-insensitive exact match. So "Order*"
    /// matches "orderGrain", while "*Grain" is compared literally.
    /// </summary>
    private static bool MatchesPattern(string candidate, string pattern)
    {
        if (string.IsNullOrWhiteSpace(pattern))
            return false;

        if (pattern == "*")
            return true;

        if (pattern.EndsWith("*", StringComparison.Ordinal))
            return candidate.StartsWith(pattern[..^1], StringComparison.OrdinalIgnoreCase);

        return string.Equals(candidate, pattern, StringComparison.OrdinalIgnoreCase);
    }

    private static double GetElapsedMilliseconds(long startedAt)
        => Stopwatch.GetElapsedTime(startedAt).TotalMilliseconds;
}
