/*
 * Holds the serializable state record for one interop instance: its identifiers, a working
 * directory, creation and last-activity times, and a message count. It can be filled through the
 * full constructor or through the public setters.
 */
using System;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

[GenerateSerializer]
public sealed class OpenCodeInteropState
{
    /// <summary>
    /// Leaves every property at its default, so WorkingDirectory is null and MessageCount is 0
    /// until they are assigned.
    /// </summary>
    public OpenCodeInteropState()
    {
    }

    public OpenCodeInteropState(
        CessionId cessionId,
        SessionId? sessionId,
        ProjectId projectId,
        string workingDirectory,
        DateTime createdAt,
        DateTime lastActivityAt,
        long messageCount)
    {
        CessionId = cessionId;
        SessionId = sessionId;
        ProjectId = projectId;
        WorkingDirectory = workingDirectory;
        CreatedAt = createdAt;
        LastActivityAt = lastActivityAt;
        MessageCount = messageCount;
    }

    /// <summary>
    /// The Orleans serializer identifies each member by its Id value, not by its name, so
    /// renumbering or reusing an Id stops previously serialized state from reading back correctly.
    /// </summary>
    [Id(0)]
    public CessionId CessionId { get; set; }

    [Id(1)]
    public SessionId? SessionId { get; set; }

    [Id(2)]
    public ProjectId ProjectId { get; set; }

    [Id(3)]
    public string WorkingDirectory { get; set; }

    [Id(4)]
    public DateTime CreatedAt { get; set; }

    [Id(5)]
    public DateTime LastActivityAt { get; set; }

    [Id(6)]
    public long MessageCount { get; set; }
}
