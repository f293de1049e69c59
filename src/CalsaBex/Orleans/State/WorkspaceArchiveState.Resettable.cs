/*
 * Serializable progress record for a workspace archive run: its start time, phase text, optional
 * generated commit message, completion flag and error message.
 */
using System;
using Orleans;

namespace CalsaBex.Orleans.State;

[GenerateSerializer]
[Alias("PCode.Orleans.State.WorkspaceArchiveState")]
public class WorkspaceArchiveState
{
    [Id(0)]
    public DateTime StartedAt { get; set; }

    [Id(1)]
    public string Phase { get; set; } = string.Empty;

    [Id(2)]
    public string? GeneratedCommitMessage { get; set; }

    [Id(3)]
    public bool IsCompleted { get; set; }

    [Id(4)]
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// Restarts the record by stamping the current UTC time, setting the phase to "collecting" and
    /// clearing the message, the completion flag and the error, so values from a previous run do
    /// not carry over.
    /// </summary>
    public void Reset()
    {
        StartedAt = DateTime.UtcNow;
        Phase = "collecting";
        GeneratedCommitMessage = null;
        IsCompleted = false;
        ErrorMessage = null;
    }
}
