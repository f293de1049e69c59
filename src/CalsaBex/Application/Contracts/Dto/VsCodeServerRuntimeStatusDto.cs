using System;
using System.Collections.Generic;

namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// The code-server runtime as seen now: values from the live runtime where it reported them,
/// otherwise those of the configured runtime.
/// </summary>
[GenerateSerializer]
public class VsCodeServerRuntimeStatusDto
{
    [Id(0)] public string Status { get; set; } = string.Empty;
    [Id(1)] public List<string> ActiveCapabilities { get; set; } = [];
    [Id(2)] public string? Host { get; set; }
    [Id(3)] public int ConfiguredPort { get; set; }
    [Id(4)] public int EffectivePort { get; set; }
    [Id(5)] public string? BaseUrl { get; set; }
    [Id(6)] public string? AuthMode { get; set; }
    [Id(7)] public string? Source { get; set; }
    [Id(8)] public bool SourceLocked { get; set; }
    [Id(9)] public bool HasSecret { get; set; }
    [Id(10)] public string? SecretSource { get; set; }
    [Id(11)] public DateTimeOffset? LastAttemptedAtUtc { get; set; }
    [Id(12)] public string? LastError { get; set; }
    [Id(13)] public string? StatusMessage { get; set; }
}
