using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>The Code Server instances listed at <see cref="ServerTimeUtc"/>: the observed endpoint first, then the managed ones.</summary>
[GenerateSerializer]
public class VsCodeServerInstancesResponseDto
{
    [Id(0)] public DateTimeOffset ServerTimeUtc { get; set; }
    [Id(1)] public int IdleTtlSeconds { get; set; }
    [Id(2)] public bool ManagedEnabled { get; set; }
    [Id(3)] public List<VsCodeServerInstanceDto> Instances { get; set; } = [];
}

/// <summary>One Code Server instance; <see cref="Ownership"/> is "observed" or "managed".</summary>
[GenerateSerializer]
public class VsCodeServerInstanceDto
{
    [Id(0)] public string InstanceId { get; set; } = string.Empty;
    [Id(1)] public string Ownership { get; set; } = string.Empty;
    [Id(2)] public string Status { get; set; } = string.Empty;
    [Id(3)] public VsCodeServerInstanceTargetDto? Target { get; set; }
    [Id(4)] public string Host { get; set; } = string.Empty;
    [Id(5)] public int Port { get; set; }
    [Id(6)] public DateTimeOffset? StartedAtUtc { get; set; }
    [Id(7)] public DateTimeOffset? LastActivityAtUtc { get; set; }
    [Id(8)] public DateTimeOffset? ExpiresAtUtc { get; set; }
    [Id(9)] public bool CanShutdown { get; set; }
    [Id(10)] public string? ShutdownBlockedReason { get; set; }
}
