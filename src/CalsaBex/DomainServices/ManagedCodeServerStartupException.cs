/*
 * A code-server startup failure that keeps the resolved runtime context, so callers can report its
 * source, version and install state.
 */
namespace CalsaBex.DomainServices;

public sealed class ManagedCodeServerStartupException : InvalidOperationException
{
    public ManagedCodeServerStartupException(
        ManagedCodeServerRuntimeContext runtimeContext,
        string message,
        Exception? innerException = null)
        : base(message, innerException)
    {
        RuntimeContext = runtimeContext;
    }

    public ManagedCodeServerRuntimeContext RuntimeContext { get; }
}
