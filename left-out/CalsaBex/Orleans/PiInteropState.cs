/*
 * Holds the same fields as OpenCodeInteropState, with Ids 0 through 6 in the same order, plus an
 * optional ProviderSessionId under Id 7. Values arrive through the full constructor or through the
 * public setters.
 */
using System;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

[GenerateSerializer]
public sealed class PiInteropState
{
    /// <summary>
    /// Leaves every property at its default, so WorkingDirectory and ProviderSessionId are null and
    /// MessageCount is 0.
    /// </summary>
    public PiInteropState()
    {
    }

    public PiInteropState(
        CessionId cessionId,
        SessionId? sessionId,
        ProjectId projectId,
        string workingDirectory,
        DateTime createdAt,
        DateTime lastActivityAt,
        long messageCount,
        string? providerSessionId)
    {
        CessionId = cessionId;
        SessionId = sessionId;
        ProjectId = projectId;
        WorkingDirectory = workingDirectory;
        CreatedAt = createdAt;
        LastActivityAt = lastActivityAt;
        MessageCount = messageCount;
        // The constructor stores providerSessionId as given, with no check, so null is kept as
        // null.
        ProviderSessionId = providerSessionId;
    }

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

    /// <summary>
    /// Any further member needs its own Id that no other member here uses, because the serializer
    /// matches stored values to members by these numbers.
    /// </summary>
    [Id(7)]
    public string? ProviderSessionId { get; set; }
}
