/*
 * Serializable shapes for listing saves and switching the active one: a catalog of entries, one
 * per save folder, an activation request naming a SaveId, and the activation result. The catalog
 * repeats the active save's id and paths at the top level, alongside the per-entry IsActive flag.
 * Id numbers mark fields for the Orleans serializer and must stay fixed.
 */
using System;
using System.Collections.Generic;
namespace CalsaBex.Application.Contracts.Dto.DataManagement;

/// <summary>
/// One save folder found under the saves root, with its paths and readiness.
/// </summary>
[GenerateSerializer]
public class SaveCatalogEntryDto
{
    [Id(0)] public string SaveId { get; set; } = string.Empty;
    [Id(1)] public string SaveRootPath { get; set; } = string.Empty;
    [Id(2)] public string ConfigRootPath { get; set; } = string.Empty;
    [Id(3)] public string DataRootPath { get; set; } = string.Empty;
    [Id(4)] public bool IsActive { get; set; }
    [Id(5)] public string State { get; set; } = string.Empty;
    /// <summary>
    /// BlockedReason is the one nullable string in the entry; the others start as empty strings.
    /// </summary>
    [Id(6)] public string? BlockedReason { get; set; }
    [Id(7)] public bool HasMigrationMetadata { get; set; }
    [Id(8)] public string MigrationStatus { get; set; } = string.Empty;
    [Id(9)] public bool ConfigDirectoryReady { get; set; }
    [Id(10)] public bool DataDirectoryReady { get; set; }
}

[GenerateSerializer]
public class SaveCatalogDto
{
    [Id(0)] public string ActiveSaveId { get; set; } = string.Empty;
    [Id(1)] public string ActiveSaveRootPath { get; set; } = string.Empty;
    [Id(2)] public string ActiveSaveConfigRootPath { get; set; } = string.Empty;
    [Id(3)] public string ActiveSaveDataRootPath { get; set; } = string.Empty;
    [Id(4)] public string SavesRootPath { get; set; } = string.Empty;
    [Id(5)] public string SystemDataRootPath { get; set; } = string.Empty;
    [Id(6)] public string ActiveSaveMigrationStatus { get; set; } = string.Empty;
    /// <summary>
    /// Saves starts as an empty list, so a catalog with no saves serializes an empty collection
    /// rather than null.
    /// </summary>
    [Id(7)] public List<SaveCatalogEntryDto> Saves { get; set; } = [];
}

[GenerateSerializer]
public class ActivateSaveResultDto
{
    [Id(0)] public string PreviousActiveSaveId { get; set; } = string.Empty;
    [Id(1)] public string ActiveSaveId { get; set; } = string.Empty;
    /// <summary>
    /// These flags are independent booleans rather than one state, so RefreshRequired,
    /// RestartRequired and ReinitializeRecommended may be set together.
    /// </summary>
    [Id(2)] public bool Changed { get; set; }
    [Id(3)] public bool RefreshRequired { get; set; }
    [Id(4)] public bool RestartRequired { get; set; }
    [Id(5)] public bool ReinitializeRecommended { get; set; }
    [Id(6)] public string Message { get; set; } = string.Empty;
    /// <summary>
    /// Nullable, so a result with no activation time carries null.
    /// </summary>
    [Id(7)] public DateTime? ActivatedAtUtc { get; set; }
}

[GenerateSerializer]
public class ActivateSaveRequestDto
{
    [Id(0)] public string SaveId { get; set; } = string.Empty;
}
