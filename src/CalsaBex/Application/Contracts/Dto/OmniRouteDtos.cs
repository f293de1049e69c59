/*
 * Data carriers for the route settings, the managed runtime's status, and model catalog entries.
 * The status and catalog types are marked for Orleans serialization with fixed field ids and type
 * aliases. The settings class has neither marker.
 */
using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Application.Contracts.Dto;

public class OmniRouteSettingsDto
{
    public bool Enabled { get; set; }
    public bool EnabledManagedStartup { get; set; }
    public string? ApiEndpoint { get; set; }
    public bool HasApiKey { get; set; }

    /// <summary>
    /// Keys are compared ignoring case, so "Foo" and "foo" refer to the same entry.
    /// </summary>
    public Dictionary<string, bool> UseModelCatalogByAgentCliId { get; set; } =
        new(StringComparer.OrdinalIgnoreCase);

    public int? ManagedPort { get; set; }
    public DateTimeOffset? UpdatedAtUtc { get; set; }
}

/// <summary>
/// The alias is the type name used in serialized data, separate from this class's namespace, so
/// keep it unchanged.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.OmniRouteRuntimeStatusDto")]
public class OmniRouteRuntimeStatusDto
{
    /// <summary>
    /// Status is a free string that starts as "disabled".
    /// </summary>
    [Id(0)] public string Status { get; set; } = "disabled";
    [Id(1)] public int? ManagedProcessId { get; set; }
    [Id(2)] public DateTimeOffset? LastAttemptedAtUtc { get; set; }
    [Id(3)] public DateTimeOffset? LastStartedAtUtc { get; set; }
    [Id(4)] public DateTimeOffset? LastHealthyAtUtc { get; set; }
    [Id(5)] public string? LastError { get; set; }
    [Id(6)] public string? BaseUrl { get; set; }
    [Id(7)] public bool OwnsRuntime { get; set; }
    [Id(8)] public string? StatusMessage { get; set; }
}

[GenerateSerializer]
[Alias("PCode.Application.Contracts.Dto.OmniRouteModelCatalogEntryDto")]
public class OmniRouteModelCatalogEntryDto
{
    /// <summary>
    /// Each [Id] number names a field in serialized data, so keep existing numbers and give new
    /// fields unused ones.
    /// </summary>
    [Id(0)] public string ProviderId { get; set; } = string.Empty;
    [Id(1)] public string ModelId { get; set; } = string.Empty;
    [Id(2)] public string QualifiedModelId { get; set; } = string.Empty;
    [Id(3)] public string OwnedBy { get; set; } = string.Empty;
}
