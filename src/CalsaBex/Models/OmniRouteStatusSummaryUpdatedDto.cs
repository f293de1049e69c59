/*
 * Defines the MessagePack payload for a status summary message, which bundles three nested
 * objects: settings, runtime state and model catalog state. Each property is written under the
 * string name in its Key attribute. The summary class sets its own message type label in its
 * constructor, and the nested classes are plain property holders. The catalog status carries a
 * list of entry objects, each naming a provider, a model, a qualified model id and an owner.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MessagePack;
using KeyAttribute = MessagePack.KeyAttribute;

namespace CalsaBex.Models;

[MessagePackObject]
public sealed class OmniRouteStatusSummaryUpdatedDto : SignalRDtoBase
{
    /// <summary>
    /// Required is a DataAnnotations validation marker, while the C# required modifier separately
    /// forces callers to set the property in an object initializer.
    /// </summary>
    [Required]
    [Key("settings")]
    public required OmniRouteSettingsSignalRDto Settings { get; set; }

    [Required]
    [Key("runtime")]
    public required OmniRouteRuntimeStatusSignalRDto Runtime { get; set; }

    [Required]
    [Key("modelCatalog")]
    public required OmniRouteModelCatalogStatusSignalRDto ModelCatalog { get; set; }

    public OmniRouteStatusSummaryUpdatedDto()
    {
        // Every instance built through this constructor gets the same versioned type string,
        // including the v1 suffix.
        Type = "omniroute.status.summary.updated.v1";
        // Target is set explicitly to null, replacing any value a base constructor may have
        // assigned.
        Target = null;
    }
}

[MessagePackObject]
public sealed class OmniRouteSettingsSignalRDto
{
    [Required]
    [Key("enabled")]
    public required bool Enabled { get; set; }

    [Required]
    [Key("enabledManagedStartup")]
    public required bool EnabledManagedStartup { get; set; }

    [Key("apiEndpoint")]
    public string? ApiEndpoint { get; set; }

    [Key("managedPort")]
    public int? ManagedPort { get; set; }

    [Required]
    [Key("useModelCatalogByAgentCliId")]
    public Dictionary<string, bool> UseModelCatalogByAgentCliId { get; set; } = new(System.StringComparer.OrdinalIgnoreCase);

    [Key("updatedAtUtc")]
    public System.DateTimeOffset? UpdatedAtUtc { get; set; }
}

[MessagePackObject]
public sealed class OmniRouteRuntimeStatusSignalRDto
{
    [Required]
    [Key("status")]
    public required string Status { get; set; }

    [Key("managedProcessId")]
    public int? ManagedProcessId { get; set; }

    [Key("lastAttemptedAtUtc")]
    public System.DateTimeOffset? LastAttemptedAtUtc { get; set; }

    [Key("lastStartedAtUtc")]
    public System.DateTimeOffset? LastStartedAtUtc { get; set; }

    [Key("lastHealthyAtUtc")]
    public System.DateTimeOffset? LastHealthyAtUtc { get; set; }

    [Key("lastError")]
    public string? LastError { get; set; }

    [Key("baseUrl")]
    public string? BaseUrl { get; set; }

    [Required]
    [Key("ownsRuntime")]
    public required bool OwnsRuntime { get; set; }

    [Key("statusMessage")]
    public string? StatusMessage { get; set; }
}

[MessagePackObject]
public sealed class OmniRouteModelCatalogEntrySignalRDto
{
    [Required]
    [Key("providerId")]
    public required string ProviderId { get; set; }

    [Required]
    [Key("modelId")]
    public required string ModelId { get; set; }

    [Required]
    [Key("qualifiedModelId")]
    public required string QualifiedModelId { get; set; }

    [Required]
    [Key("ownedBy")]
    public required string OwnedBy { get; set; }
}

[MessagePackObject]
public sealed class OmniRouteModelCatalogStatusSignalRDto
{
    [Key("lastAttemptedAtUtc")]
    public System.DateTimeOffset? LastAttemptedAtUtc { get; set; }

    [Key("lastSuccessfulRefreshAtUtc")]
    public System.DateTimeOffset? LastSuccessfulRefreshAtUtc { get; set; }

    [Required]
    [Key("isStale")]
    public required bool IsStale { get; set; }

    [Required]
    [Key("source")]
    public required string Source { get; set; }

    [Key("lastError")]
    public string? LastError { get; set; }

    [Key("refreshDurationMs")]
    public int? RefreshDurationMs { get; set; }

    [Key("apiEndpoint")]
    public string? ApiEndpoint { get; set; }

    [Required]
    [Key("entries")]
    public List<OmniRouteModelCatalogEntrySignalRDto> Entries { get; set; } = [];
}
