using System.Collections.Concurrent;
using System.Diagnostics;

namespace TallaTia.Libs.Core.Audits.Services;

/// <summary>
/// What one pass of the audit pipeline collected: <see cref="Usage"/> holds the raw material recorded before the
/// work (for example the full executor output), <see cref="UsageEntities"/> what the work stored.
/// </summary>
public sealed class AuditPipelineManager
{
    private readonly ConcurrentDictionary<string, object?> _usage = new(StringComparer.Ordinal);

    internal AuditPipelineManager(object? messageId, object? role)
    {
        MessageId = messageId;
        Role = role;
    }

    public object? MessageId { get; }

    public object? Role { get; }

    public IReadOnlyDictionary<string, object?> Usage => _usage;

    public ConcurrentDictionary<string, object> UsageEntities { get; } = new(StringComparer.Ordinal);

    /// <summary>Records a usage entry; a later entry under the same key replaces the earlier one.</summary>
    public void Add(string key, object? value)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(key);
        _usage[key] = value;
    }
}

/// <summary>The audit record written for one message, to <see cref="AuditStreamMessage{TEntity, TResult}.DiagnosticName"/>.</summary>
public sealed record AuditStreamRecord(
    object? MessageId,
    object? Role,
    string EntityType,
    bool? Stored,
    object? Entity,
    IReadOnlyDictionary<string, object?> Usage,
    IReadOnlyDictionary<string, object> UsageEntities,
    Exception? Failure,
    TimeSpan Duration);

/// <summary>
/// Runs the store-and-emit of one streamed message as an audited pipeline: <c>pipelineUsage</c> records what came
/// in, <c>processLogic</c> stores it (returning whether it was stored), <c>onReturnLogic</c> builds the value handed
/// back. Each pass is written as an <see cref="AuditStreamRecord"/> to a <see cref="DiagnosticListener"/>. A failure
/// goes to <c>processException</c> with what was known by then, and its answer is returned instead of a throw.
/// </summary>
/// <typeparam name="TEntity">The audited entity, as found among the usage entities.</typeparam>
/// <typeparam name="TResult">The value the pipeline returns.</typeparam>
public static class AuditStreamMessage<TEntity, TResult>
{
    public const string DiagnosticName = "TallaTia.Libs.Core.Audits";
    public const string RecordEventName = "StreamMessageAudited";

    private static readonly DiagnosticListener Listener = new(DiagnosticName);

    public static async Task<TResult?> SaveAndEmitAsync<TId, TRole>(
        TId messageId,
        TRole role,
        Func<Exception, TId, TRole, bool?, TResult?, ValueTask<TResult?>> processException,
        Action<AuditPipelineManager>? pipelineUsage,
        Func<AuditPipelineManager, Task<bool>> processLogic,
        Func<AuditPipelineManager, ValueTask<TResult>> onReturnLogic)
    {
        ArgumentNullException.ThrowIfNull(processException);
        ArgumentNullException.ThrowIfNull(processLogic);
        ArgumentNullException.ThrowIfNull(onReturnLogic);

        var manager = new AuditPipelineManager(messageId, role);
        var started = Stopwatch.GetTimestamp();
        bool? stored = null;
        TResult? result = default;
        try
        {
            pipelineUsage?.Invoke(manager);
            stored = await processLogic(manager).ConfigureAwait(false);
            result = await onReturnLogic(manager).ConfigureAwait(false);
            Emit(manager, stored, null, started);
            return result;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            Emit(manager, stored, exception, started);
            return await processException(exception, messageId, role, stored, result).ConfigureAwait(false);
        }
    }

    private static void Emit(AuditPipelineManager manager, bool? stored, Exception? failure, long started)
    {
        if (!Listener.IsEnabled(RecordEventName))
        {
            return;
        }

        var entity = manager.UsageEntities.Values.OfType<TEntity>().FirstOrDefault();
        Listener.Write(RecordEventName, new AuditStreamRecord(
            manager.MessageId,
            manager.Role,
            typeof(TEntity).Name,
            stored,
            entity,
            new Dictionary<string, object?>(manager.Usage),
            new Dictionary<string, object>(manager.UsageEntities),
            failure,
            Stopwatch.GetElapsedTime(started)));
    }
}
