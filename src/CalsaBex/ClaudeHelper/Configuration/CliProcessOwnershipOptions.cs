namespace CalsaBex.ClaudeHelper.Configuration;

/// <summary>
/// AI:CliProcessOwnership: where the agent CLI processes this host started are recorded, so a
/// later host can end the ones a crashed or killed host left behind.
/// </summary>
public class CliProcessOwnershipOptions
{
    public bool PersistenceEnabled { get; set; } = true;

    /// <summary>
    /// The owned-process state file; defaults to cli-processes/owned-processes.json under the
    /// data root. A relative path resolves against the current directory.
    /// </summary>
    public string? StateFilePath { get; set; }
}
