/*
 * Emits tracing spans and metrics for AI model requests and agent runs. Every public method first
 * reads the current options snapshot and does nothing, or returns null, unless telemetry, the
 * matching tracing or metrics switch, and the AI-agent section are all on, so option changes apply
 * from the next call. The Start methods return a started Activity that the caller stops or
 * disposes. The Record methods build a base TagList through CreateCommonTags, add call-specific
 * tags normalized by CalsaBexTelemetryTagNormalizer, and write to the instruments in
 * CalsaBexTelemetryConstants. RecordAiFailure passes straight into RecordAiRequest.
 */
using System.Diagnostics;
using Microsoft.Extensions.Options;

namespace CalsaBex.Telemetry;

public sealed class CalsaBexAIAgentTelemetry(IOptionsMonitor<CalsaBexTelemetryOptions> optionsMonitor)
{
    private readonly IOptionsMonitor<CalsaBexTelemetryOptions> _optionsMonitor = optionsMonitor;

    public Activity? StartAiRequestActivity(AITelemetryContext context)
    {
        var options = _optionsMonitor.CurrentValue;
        // If any one of the three switches is off the result is null, so callers must accept a
        // null activity.
        if (!options.Enabled || !options.EnableTracing || !options.AIAgent.Enabled)
            return null;

        var activity = CalsaBexTelemetryConstants.ActivitySource.StartActivity(
            "calsabex.ai.request",
            ActivityKind.Internal);
        // StartActivity also returns null when no listener samples the source, which gives the
        // same result as a disabled switch.
        if (activity is null)
            return null;

        // Spans get the resolved project id and the raw user id here, while metrics run both
        // through option-aware handling in CreateCommonTags, so the two can carry different values
        // for the same call.
        ApplyCommonActivityTags(activity, context.ProjectId, context.UserId);
        activity.SetTag("provider", CalsaBexTelemetryTagNormalizer.NormalizeProvider(context.Provider));
        activity.SetTag("model", CalsaBexTelemetryTagNormalizer.NormalizeModel(context.Model));
        activity.SetTag("operation", CalsaBexTelemetryTagNormalizer.NormalizeOperation(context.Operation));

        // agent_name is optional for AI requests and is left off when blank. RecordAiRequest
        // follows the same rule for its metric tags.
        if (!string.IsNullOrWhiteSpace(context.AgentName))
            activity.SetTag("agent_name", CalsaBexTelemetryTagNormalizer.NormalizeAgentName(context.AgentName));

        return activity;
    }

    public Activity? StartAgentExecutionActivity(AgentTelemetryContext context)
    {
        var options = _optionsMonitor.CurrentValue;
        if (!options.Enabled || !options.EnableTracing || !options.AIAgent.Enabled)
            return null;

        var activity = CalsaBexTelemetryConstants.ActivitySource.StartActivity(
            "calsabex.agent.execution",
            ActivityKind.Internal);
        if (activity is null)
            return null;

        ApplyCommonActivityTags(activity, context.ProjectId, context.UserId);
        activity.SetTag("agent_name", CalsaBexTelemetryTagNormalizer.NormalizeAgentName(context.AgentName));
        activity.SetTag("operation", CalsaBexTelemetryTagNormalizer.NormalizeOperation(context.Operation));
        return activity;
    }

    public void RecordAiRequest(
        AITelemetryContext context,
        TimeSpan duration,
        TokenTelemetryUsage? usage,
        string outcome,
        string? errorType = null)
    {
        var options = _optionsMonitor.CurrentValue;
        if (!options.Enabled || !options.EnableMetrics || !options.AIAgent.Enabled)
            return;

        // Starting an activity makes it current on that async flow, so a call made inside the span
        // from StartAiRequestActivity uses that span for trace state and trace id.
        var activity = Activity.Current;
        var tags = CreateCommonTags(context.ProjectId, context.UserId, activity);
        tags.Add("provider", CalsaBexTelemetryTagNormalizer.NormalizeProvider(context.Provider));
        tags.Add("model", CalsaBexTelemetryTagNormalizer.NormalizeModel(context.Model));
        tags.Add("operation", CalsaBexTelemetryTagNormalizer.NormalizeOperation(context.Operation));
        tags.Add("outcome", CalsaBexTelemetryTagNormalizer.NormalizeOutcome(outcome));

        if (!string.IsNullOrWhiteSpace(context.AgentName))
            tags.Add("agent_name", CalsaBexTelemetryTagNormalizer.NormalizeAgentName(context.AgentName));

        CalsaBexTelemetryConstants.AiRequestCounter.Add(1, in tags);
        // Duration is recorded in milliseconds with exactly the same tags as the counter.
        CalsaBexTelemetryConstants.AiRequestDuration.Record(duration.TotalMilliseconds, in tags);

        if (!string.IsNullOrWhiteSpace(errorType))
        {
            // TagList is a struct, so this is a copy. error_type goes only on the error counter,
            // and the token counters below still get the list without it.
            var errorTags = tags;
            errorTags.Add("error_type", CalsaBexTelemetryTagNormalizer.NormalizeErrorType(null, errorType));
            CalsaBexTelemetryConstants.AiErrorCounter.Add(1, in errorTags);
        }

        // Failures arrive here with usage null, so they count the request, its duration and its
        // error but no tokens.
        if (usage is null)
            return;

        // RecordTokenUsage drops counts at or below zero. With prompt 120, completion 0 and total
        // 120, only the prompt and total counters move.
        RecordTokenUsage(in tags, usage.PromptTokens, "prompt");
        RecordTokenUsage(in tags, usage.CompletionTokens, "completion");
        RecordTokenUsage(in tags, usage.TotalTokens, "total");

        if (usage.CachedPromptTokens > 0)
            RecordTokenUsage(in tags, usage.CachedPromptTokens, "cached_prompt");

        if (usage.CachedCompletionTokens > 0)
            RecordTokenUsage(in tags, usage.CachedCompletionTokens, "cached_completion");
    }

    public void RecordAiFailure(
        AITelemetryContext context,
        TimeSpan duration,
        Exception? exception = null,
        string? explicitErrorType = null)
    {
        // The error type is worked out from the exception and the explicit string. The call then
        // becomes an ordinary request record with outcome "failure" and no usage, under
        // RecordAiRequest's metrics gate.
        var errorType = CalsaBexTelemetryTagNormalizer.NormalizeErrorType(exception, explicitErrorType);
        RecordAiRequest(context, duration, usage: null, outcome: "failure", errorType);
    }

    public void RecordAgentStarted(AgentTelemetryContext context)
    {
        var options = _optionsMonitor.CurrentValue;
        if (!options.Enabled || !options.EnableMetrics || !options.AIAgent.Enabled)
            return;

        var tags = CreateCommonTags(context.ProjectId, context.UserId, Activity.Current);
        tags.Add("agent_name", CalsaBexTelemetryTagNormalizer.NormalizeAgentName(context.AgentName));
        tags.Add("operation", CalsaBexTelemetryTagNormalizer.NormalizeOperation(context.Operation));
        // The literal "start" bypasses NormalizeOutcome. Starts and outcomes share one counter and
        // differ only in this tag.
        tags.Add("outcome", "start");
        CalsaBexTelemetryConstants.AgentLifecycleCounter.Add(1, in tags);
    }

    public void RecordAgentOutcome(
        AgentTelemetryContext context,
        TimeSpan duration,
        string outcome,
        string? errorType = null)
    {
        var options = _optionsMonitor.CurrentValue;
        if (!options.Enabled || !options.EnableMetrics || !options.AIAgent.Enabled)
            return;

        var tags = CreateCommonTags(context.ProjectId, context.UserId, Activity.Current);
        tags.Add("agent_name", CalsaBexTelemetryTagNormalizer.NormalizeAgentName(context.AgentName));
        tags.Add("operation", CalsaBexTelemetryTagNormalizer.NormalizeOperation(context.Operation));
        tags.Add("outcome", CalsaBexTelemetryTagNormalizer.NormalizeOutcome(outcome));

        CalsaBexTelemetryConstants.AgentLifecycleCounter.Add(1, in tags);
        // Only the outcome record carries a duration; the start record is a count alone.
        CalsaBexTelemetryConstants.AgentDuration.Record(duration.TotalMilliseconds, in tags);

        if (!string.IsNullOrWhiteSpace(errorType))
        {
            var errorTags = tags;
            errorTags.Add("error_type", CalsaBexTelemetryTagNormalizer.NormalizeErrorType(null, errorType));
            // Agent errors go to the same AI error counter as request errors. They can be told
            // apart because they carry agent tags and no provider or model.
            CalsaBexTelemetryConstants.AiErrorCounter.Add(1, in errorTags);
        }
    }

    public void RecordToolOutcome(
        AgentTelemetryContext context,
        string toolName,
        string outcome)
    {
        var options = _optionsMonitor.CurrentValue;
        if (!options.Enabled || !options.EnableMetrics || !options.AIAgent.Enabled)
            return;

        var tags = CreateCommonTags(context.ProjectId, context.UserId, Activity.Current);
        tags.Add("agent_name", CalsaBexTelemetryTagNormalizer.NormalizeAgentName(context.AgentName));
        tags.Add("operation", CalsaBexTelemetryTagNormalizer.NormalizeOperation(context.Operation));
        tags.Add("tool_name", CalsaBexTelemetryTagNormalizer.NormalizeToolName(toolName));
        tags.Add("outcome", CalsaBexTelemetryTagNormalizer.NormalizeOutcome(outcome));
        CalsaBexTelemetryConstants.AgentToolOutcomeCounter.Add(1, in tags);
    }

    /// <summary>
    /// trace_state is always present. project_id is added only when IncludeProjectDimension is on,
    /// and user and trace_id only when the normalizer returns a non-blank value under the current
    /// options.
    /// </summary>
    private TagList CreateCommonTags(string? projectId, string? userId, Activity? activity)
    {
        var options = _optionsMonitor.CurrentValue;
        var tags = new TagList
        {
            { "trace_state", CalsaBexTelemetryTagNormalizer.ResolveTraceState(activity) }
        };

        if (options.AIAgent.IncludeProjectDimension)
            tags.Add("project_id", CalsaBexTelemetryTagNormalizer.NormalizeProjectId(CalsaBexTelemetryTagNormalizer.ResolveProjectId(projectId, activity)));

        var normalizedUser = CalsaBexTelemetryTagNormalizer.NormalizeUserDimension(userId, options);
        if (!string.IsNullOrWhiteSpace(normalizedUser))
            tags.Add("user", normalizedUser);

        var traceId = CalsaBexTelemetryTagNormalizer.ResolveTraceId(activity, options);
        if (!string.IsNullOrWhiteSpace(traceId))
            tags.Add("trace_id", traceId);

        return tags;
    }

    private static void ApplyCommonActivityTags(Activity activity, string? projectId, string? userId)
    {
        // This is called right after StartActivity, so Activity.Current is normally the activity
        // being tagged.
        var normalizedProject = CalsaBexTelemetryTagNormalizer.ResolveProjectId(projectId, Activity.Current);
        if (!string.IsNullOrWhiteSpace(normalizedProject))
            activity.SetTag("project_id", normalizedProject);

        if (!string.IsNullOrWhiteSpace(userId))
            activity.SetTag("user", userId);
    }

    /// <summary>
    /// The base list is passed by reference to avoid a struct copy on each call. The local copy
    /// below lets token_type be added without touching the caller's list.
    /// </summary>
    private static void RecordTokenUsage(in TagList baseTags, long value, string tokenType)
    {
        if (value <= 0)
            return;

        var tags = baseTags;
        tags.Add("token_type", CalsaBexTelemetryTagNormalizer.NormalizeTokenType(tokenType));
        CalsaBexTelemetryConstants.AiTokenCounter.Add(value, in tags);
    }
}
