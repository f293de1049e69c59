/*
 * Times Entity Framework Core database commands as client spans and as a duration histogram. Each
 * Executing override, sync or async, starts a span and stores it in a concurrent dictionary under
 * EF's CommandId. The matching Executed, Failed or Canceled override removes it by the same id,
 * sets its status and stops it, so start and end can run on different threads. Command text goes
 * through the redactor, and only its operation, target and summary reach tags. Starting a span
 * checks the options but completion does not, so the duration is recorded even with tracing or
 * telemetry off. Every override calls the base after its own work.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Data.Common;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Options;

namespace CalsaBex.Telemetry;

public sealed class DatabaseCommandTelemetryInterceptor : DbCommandInterceptor
{
    /// <summary>
    /// Holds one entry per command in flight, keyed by CommandId. StartActivity writes the entry
    /// and CompleteActivity takes it out.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, Activity> _activities = [];
    private readonly IOptionsMonitor<CalsaBexTelemetryOptions> _optionsMonitor;
    private readonly CalsaBexTelemetryRedactor _redactor;

    public DatabaseCommandTelemetryInterceptor(
        IOptionsMonitor<CalsaBexTelemetryOptions> optionsMonitor,
        CalsaBexTelemetryRedactor redactor)
    {
        _optionsMonitor = optionsMonitor;
        _redactor = redactor;
    }

    /// <summary>
    /// Each of the six Executing overrides has this shape: start the span, then return the base
    /// result untouched.
    /// </summary>
    public override InterceptionResult<DbDataReader> ReaderExecuting(
        DbCommand command,
        CommandEventData eventData,
        InterceptionResult<DbDataReader> result)
    {
        StartActivity(command, eventData);
        return base.ReaderExecuting(command, eventData, result);
    }

    public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(
        DbCommand command,
        CommandEventData eventData,
        InterceptionResult<DbDataReader> result,
        CancellationToken cancellationToken = default)
    {
        StartActivity(command, eventData);
        return base.ReaderExecutingAsync(command, eventData, result, cancellationToken);
    }

    public override InterceptionResult<object?> ScalarExecuting(
        DbCommand command,
        CommandEventData eventData,
        InterceptionResult<object?> result)
    {
        StartActivity(command, eventData);
        return base.ScalarExecuting(command, eventData, result);
    }

    public override ValueTask<InterceptionResult<object?>> ScalarExecutingAsync(
        DbCommand command,
        CommandEventData eventData,
        InterceptionResult<object?> result,
        CancellationToken cancellationToken = default)
    {
        StartActivity(command, eventData);
        return base.ScalarExecutingAsync(command, eventData, result, cancellationToken);
    }

    public override InterceptionResult<int> NonQueryExecuting(
        DbCommand command,
        CommandEventData eventData,
        InterceptionResult<int> result)
    {
        StartActivity(command, eventData);
        return base.NonQueryExecuting(command, eventData, result);
    }

    public override ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(
        DbCommand command,
        CommandEventData eventData,
        InterceptionResult<int> result,
        CancellationToken cancellationToken = default)
    {
        StartActivity(command, eventData);
        return base.NonQueryExecutingAsync(command, eventData, result, cancellationToken);
    }

    /// <summary>
    /// The six Executed overrides complete with no exception, which gives outcome "ok" and status
    /// Ok.
    /// </summary>
    public override DbDataReader ReaderExecuted(
        DbCommand command,
        CommandExecutedEventData eventData,
        DbDataReader result)
    {
        CompleteActivity(command, eventData, exception: null);
        return base.ReaderExecuted(command, eventData, result);
    }

    public override ValueTask<DbDataReader> ReaderExecutedAsync(
        DbCommand command,
        CommandExecutedEventData eventData,
        DbDataReader result,
        CancellationToken cancellationToken = default)
    {
        CompleteActivity(command, eventData, exception: null);
        return base.ReaderExecutedAsync(command, eventData, result, cancellationToken);
    }

    public override object? ScalarExecuted(
        DbCommand command,
        CommandExecutedEventData eventData,
        object? result)
    {
        CompleteActivity(command, eventData, exception: null);
        return base.ScalarExecuted(command, eventData, result);
    }

    public override ValueTask<object?> ScalarExecutedAsync(
        DbCommand command,
        CommandExecutedEventData eventData,
        object? result,
        CancellationToken cancellationToken = default)
    {
        CompleteActivity(command, eventData, exception: null);
        return base.ScalarExecutedAsync(command, eventData, result, cancellationToken);
    }

    public override int NonQueryExecuted(
        DbCommand command,
        CommandExecutedEventData eventData,
        int result)
    {
        CompleteActivity(command, eventData, exception: null);
        return base.NonQueryExecuted(command, eventData, result);
    }

    public override ValueTask<int> NonQueryExecutedAsync(
        DbCommand command,
        CommandExecutedEventData eventData,
        int result,
        CancellationToken cancellationToken = default)
    {
        CompleteActivity(command, eventData, exception: null);
        return base.NonQueryExecutedAsync(command, eventData, result, cancellationToken);
    }

    public override void CommandFailed(DbCommand command, CommandErrorEventData eventData)
    {
        // EF's own exception from the event data supplies the exception type tag and the status
        // message.
        CompleteActivity(command, eventData, eventData.Exception);
        base.CommandFailed(command, eventData);
    }

    public override Task CommandFailedAsync(
        DbCommand command,
        CommandErrorEventData eventData,
        CancellationToken cancellationToken = default)
    {
        CompleteActivity(command, eventData, eventData.Exception);
        return base.CommandFailedAsync(command, eventData, cancellationToken);
    }

    public override void CommandCanceled(DbCommand command, CommandEndEventData eventData)
    {
        // The cancel event passes no exception here, so a new OperationCanceledException is used.
        // The cancel is therefore recorded as an error with that type and its default message.
        CompleteActivity(command, eventData, new OperationCanceledException());
        base.CommandCanceled(command, eventData);
    }

    public override Task CommandCanceledAsync(
        DbCommand command,
        CommandEndEventData eventData,
        CancellationToken cancellationToken = default)
    {
        CompleteActivity(command, eventData, new OperationCanceledException());
        return base.CommandCanceledAsync(command, eventData, cancellationToken);
    }

    /// <summary>
    /// This is public so other code can produce the same provider name form as the registration
    /// extensions.
    /// </summary>
    public static string NormalizeProviderName(string? providerName)
        => CalsaBexTelemetryRegistrationExtensions.NormalizeProviderName(providerName);

    private void StartActivity(DbCommand command, CommandEventData eventData)
    {
        var options = _optionsMonitor.CurrentValue;
        if (!options.Enabled || !options.EnableTracing)
            return;

        var activity = CreateActivity(command, eventData);
        // The indexer overwrites any earlier entry for the same CommandId. When no listener
        // samples the source, the activity is null and is still stored. CompleteActivity then
        // removes it, and its null-conditional calls do nothing.
        _activities[eventData.CommandId] = activity!;
    }

    private Activity? CreateActivity(DbCommand command, CommandEventData eventData)
    {
        var redacted = _redactor.DescribeDatabaseCommand(command.CommandText);
        // Context can be null, and then a null provider name is passed to the normalizer.
        var providerName = NormalizeProviderName(eventData.Context?.Database.ProviderName);
        var activity = CalsaBexTelemetryConstants.ActivitySource.StartActivity(
            "calsabex.database.command",
            ActivityKind.Client);

        activity?.SetTag("db.system", providerName);
        activity?.SetTag("db.operation.name", redacted.Operation);
        activity?.SetTag("db.collection.name", redacted.Target);
        activity?.SetTag("calsabex.db.command", redacted.Summary);

        return activity;
    }

    private void CompleteActivity(DbCommand command, CommandEndEventData eventData, Exception? exception)
    {
        // The command is redacted again here rather than read from the span, so the metric tags
        // exist even when no span was started.
        var redacted = _redactor.DescribeDatabaseCommand(command.CommandText);
        var providerName = NormalizeProviderName(eventData.Context?.Database.ProviderName);
        var outcome = exception is null ? "ok" : "error";
        var tags = new TagList
        {
            { "db.system", providerName },
            { "db.operation.name", redacted.Operation },
            { "db.collection.name", redacted.Target },
            { "calsabex.execution.status", outcome }
        };

        // eventData.Duration comes from EF, so the histogram depends on neither the span nor the
        // dictionary.
        CalsaBexTelemetryConstants.DatabaseCommandDuration.Record(eventData.Duration.TotalMilliseconds, in tags);

        // TryRemove fetches and drops the entry in one step. A second completion for the same id
        // finds nothing and only records the metric.
        if (_activities.TryRemove(eventData.CommandId, out var activity))
        {
            if (exception is null)
                activity?.SetStatus(ActivityStatusCode.Ok);
            else
            {
                activity?.SetTag("exception.type", exception.GetType().FullName);
                // The exception message becomes the span's status description.
                activity?.SetStatus(ActivityStatusCode.Error, exception.Message);
            }

            // Stop ends the span and fixes its duration.
            activity?.Stop();
        }
    }
}
