using System.Diagnostics;

namespace TallaTia.Libs.Providers.Runtime;

/// <summary>
/// Told of each agent CLI process a provider starts, right after the start, so the host can record
/// the process as its own (and end it after a crash); the tracker itself notices when it exits.
/// </summary>
public interface ICliProcessOwnershipTracker
{
    Task TrackAsync(Process process, string executablePath, string? workingDirectory);
}
