/*
 * Runs an external executable with an argument list and returns a TokscaleProcessResult. The enum
 * names four outcomes: exit, timeout, oversized output and start failure.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

public enum TokscaleProcessOutcome
{
    Exited,
    TimedOut,
    OutputTooLarge,
    StartFailed,
}

public interface ITokscaleProcessRunner
{
    Task<TokscaleProcessResult> RunAsync(
        string executablePath,
        IReadOnlyList<string> arguments,
        CancellationToken cancellationToken);
}
