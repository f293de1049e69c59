namespace CalsaBex.ClaudeHelper.Utils;

/// <summary>
/// Immutable identity for the agent run being executed. All values may be empty when unavailable.
/// </summary>
public sealed record AgentRunContext(
    string SessionId,
    string ProjectId,
    string ProjectName,
    string ProjectPath,
    string WorkingDirectory);

/// <summary>
/// Carries run identity across async continuations without leaking through unrelated process work.
/// </summary>
public static class AgentRunContextScope
{
    /// <summary>
    /// Each async flow sees its own value; a push inside a child task does not reach the parent.
    /// </summary>
    private static readonly AsyncLocal<AgentRunContext?> CurrentSlot = new();

    public static AgentRunContext? Current => CurrentSlot.Value;

    public static IDisposable Push(AgentRunContext context)
    {
        ArgumentNullException.ThrowIfNull(context);

        var previous = CurrentSlot.Value;
        CurrentSlot.Value = context;
        return new RestoreScope(previous);
    }

    private sealed class RestoreScope(AgentRunContext? previous) : IDisposable
    {
        /// <summary>
        /// A second Dispose does nothing, so a scope restored twice cannot overwrite a context
        /// pushed afterwards.
        /// </summary>
        private bool _disposed;

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            CurrentSlot.Value = previous;
        }
    }
}
