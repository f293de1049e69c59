/*
 * Defines data shapes passed between components, plus a parser that reads research output vault
 * details from session metadata. RepositoryInfoDto is a flat record of a repository's git state
 * and display hints. It carries both Orleans and MessagePack attributes, so the same type works
 * with either serializer. ResearchOutputVaultMetadata.Read turns a session metadata JSON string
 * into a ResearchOutputVaultSnapshot, preferring a nested "researchOutputVault" object and falling
 * back to flat legacy keys.
 */
namespace CalsaBex.Models;

using global::MessagePack.Formatters;
using MessagePack;
using Orleans;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Nodes;

/// <summary>
/// Each property has an Orleans Id and a MessagePack string key, and MessagePackObject(false) does
/// not derive keys from property names. A new property therefore needs its own unused Id and Key.
/// Renumbering or renaming existing ones changes how stored or in-flight data is read.
/// </summary>
[Alias("CalsaBex.Models.RepositoryInfoDto")]
[GenerateSerializer]
[MessagePackObject(false)]
public class RepositoryInfoDto
{
    [Id(0)]
    [Key("name")]
    public string Name { get; set; } = string.Empty;

    [Id(1)]
    [Key("path")]
    public string Path { get; set; } = string.Empty;

    [Id(2)]
    [Key("relativePath")]
    public string RelativePath { get; set; } = string.Empty;

    [Id(3)]
    [Key("isValidGitRepo")]
    public bool IsValidGitRepo { get; set; }

    /// <summary>
    /// Branch, Type, Icon, Url, TrackingBranch, SyncState and Code have no initializer, so they
    /// stay null until set, unlike the strings initialized to empty.
    /// </summary>
    [Id(4)]
    [Key("branch")]
    public string Branch { get; set; }

    [Id(5)]
    [Key("hasUncommittedChanges")]
    public bool HasUncommittedChanges { get; set; }

    [Id(6)]
    [Key("unpushedCommitCount")]
    public int UnpushedCommitCount { get; set; }

    [Id(7)]
    [Key("displayName")]
    public string DisplayName { get; set; } = string.Empty;

    [Id(8)]
    [Key("type")]
    public string Type { get; set; }

    [Id(9)]
    [Key("icon")]
    public string Icon { get; set; }

    [Id(10)]
    [Key("isOptional")]
    public bool IsOptional { get; set; }

    [Id(11)]
    [Key("isSanitized")]
    public bool IsSanitized { get; set; }

    [Id(12)]
    [Key("sanitizationReason")]
    public string SanitizationReason { get; set; } = string.Empty;

    [Id(13)]
    [Key("hasNameWarning")]
    public bool HasNameWarning { get; set; }

    [Id(14)]
    [Key("nameWarnings")]
    public List<string> NameWarnings { get; set; } = new List<string>();

    [Id(15)]
    [Key("url")]
    public string Url { get; set; }

    [Id(16)]
    [Key("hasTrackingBranch")]
    public bool HasTrackingBranch { get; set; }

    [Id(17)]
    [Key("trackingBranch")]
    public string TrackingBranch { get; set; }

    [Id(18)]
    [Key("aheadCount")]
    public int AheadCount { get; set; }

    [Id(19)]
    [Key("behindCount")]
    public int BehindCount { get; set; }

    [Id(20)]
    [Key("syncState")]
    public string SyncState { get; set; }

    [Id(21)]
    [Key("code")]
    public string Code { get; set; }

    [Id(22)]
    [Key("collapseToMore")]
    public bool CollapseToMore { get; set; }

    [Id(23)]
    [Key("tags")]
    public List<string> Tags { get; set; } = new List<string>();
}

/// <summary>
/// Captured outward output vault for a delegated Research manager session.
/// </summary>
public sealed record ResearchOutputVaultSnapshot
{
    public required string VaultId { get; init; }

    public required string WorkspacePath { get; init; }

    public string? VaultName { get; init; }

    public string? VaultType { get; init; }
}

/// <summary>
/// Shared parsing for session metadata that describes the
/// Research manager's outward output vault.
/// </summary>
public static class ResearchOutputVaultMetadata
{
    /// <summary>
    /// These four keys are read inside the nested "researchOutputVault" object; the Legacy
    /// constants below are read from the top level of the metadata.
    /// </summary>
    private const string VaultIdKey = "id";
    private const string WorkspacePathKey = "workspacePath";
    private const string VaultNameKey = "name";
    private const string VaultTypeKey = "type";
    private const string LegacyOutputVaultIdKey = "autoTaskOutputVaultId";
    private const string LegacyOutputVaultNameKey = "autoTaskOutputVaultName";
    private const string LegacyOutputVaultTypeKey = "autoTaskOutputVaultType";
    private const string LegacyOutputVaultPathKey = "autoTaskOutputVaultPath";

    /// <summary>
    /// Returns null when neither source yields both an id and a workspace path. The nested object
    /// wins only if it is complete. For
    /// {"researchOutputVault":{"id":"v1"},"autoTaskOutputVaultId":"v2","autoTaskOutputVaultPath":"w"},
    /// the nested object lacks workspacePath, so the legacy pair gives VaultId "v2".
    /// </summary>
    public static ResearchOutputVaultSnapshot? Read(string? sessionMetadata)
    {
        var metadata = ParseMetadataObject(sessionMetadata);
        if (metadata["researchOutputVault"] is JsonObject nested
            && TryCreateSnapshot(
                ReadString(nested, VaultIdKey),
                ReadString(nested, WorkspacePathKey),
                ReadString(nested, VaultNameKey),
                ReadString(nested, VaultTypeKey),
                out var explicitSnapshot))
        {
            return explicitSnapshot;
        }

        if (!TryCreateSnapshot(
            ReadString(metadata, LegacyOutputVaultIdKey),
            ReadString(metadata, LegacyOutputVaultPathKey),
            ReadString(metadata, LegacyOutputVaultNameKey),
            ReadString(metadata, LegacyOutputVaultTypeKey),
            out var legacySnapshot))
        {
            return null;
        }

        return legacySnapshot;
    }

    /// <summary>
    /// Id and path are required and must contain non-whitespace; name and type are optional and
    /// stay null when absent.
    /// </summary>
    private static bool TryCreateSnapshot(
        string? vaultId,
        string? workspacePath,
        string? vaultName,
        string? vaultType,
        out ResearchOutputVaultSnapshot? snapshot)
    {
        snapshot = null;
        if (string.IsNullOrWhiteSpace(vaultId) || string.IsNullOrWhiteSpace(workspacePath))
        {
            return false;
        }

        snapshot = new ResearchOutputVaultSnapshot
        {
            VaultId = vaultId.Trim(),
            WorkspacePath = workspacePath.Trim(),
            VaultName = vaultName?.Trim(),
            VaultType = vaultType?.Trim()
        };
        return true;
    }

    /// <summary>
    /// JSON parse errors do not escape from here. Null, blank or malformed text, and valid JSON
    /// that is not an object (such as an array), all yield an empty object. Its indexer returns
    /// null for every key, so Read ends up returning null.
    /// </summary>
    private static JsonObject ParseMetadataObject(string? metadata)
    {
        if (string.IsNullOrWhiteSpace(metadata))
        {
            return new JsonObject();
        }

        try
        {
            return JsonNode.Parse(metadata) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            return new JsonObject();
        }
    }

    /// <summary>
    /// Only JSON string values count. A number such as "id": 42 fails TryGetValue&lt;string&gt; and
    /// reads as null, which makes TryCreateSnapshot reject the snapshot.
    /// </summary>
    private static string? ReadString(JsonObject jsonObject, string key)
    {
        if (jsonObject[key] is not JsonValue value)
        {
            return null;
        }

        return value.TryGetValue<string>(out var text) ? text?.Trim() : null;
    }
}

public static class ScanExcludePatterns
{
    public static readonly string[] DefaultExclusions = new[]
    {
        ".git", ".svn", ".hg", ".vscode", ".idea",
        "node_modules", "__pycache__", ".venv", "venv", ".virtualenv", "env",
        "target", "bin", "obj", "dist", "build", ".next", ".nuxt"
    };
}
