/*
 * Keeps one secondary profession catalog snapshot in memory, guarded by a lock. Reads and writes
 * both pass through CloneSnapshot, so callers and the stored field never hold the same mutable
 * lists, dictionaries or item objects. Cloning also normalizes the text fields. Until SetSnapshot
 * is first called, readers get a stale "fallback" snapshot with no items and an explanatory error
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalsaBex.Application.Contracts.Configuration;

namespace CalsaBex.Application.Services;

public sealed class SecondaryProfessionCatalogProvider : ISecondaryProfessionCatalogProvider
{
    /// <summary>
    /// Private lock object that serializes every read and replacement of _snapshot.
    /// </summary>
    private readonly object _syncRoot = new();

    /// <summary>
    /// Replaced as a whole under the lock and never mutated in place, so a reader always sees one
    /// complete snapshot.
    /// </summary>
    private SecondaryProfessionCatalogRuntimeSnapshot _snapshot = CreateInitialSnapshot();

    public SecondaryProfessionCatalogRuntimeSnapshot GetSnapshot()
    {
        lock (_syncRoot)
        {
            // Returns a copy, so a caller that edits the result cannot change what later callers
            // see.
            return CloneSnapshot(_snapshot);
        }
    }

    public void SetSnapshot(SecondaryProfessionCatalogRuntimeSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        lock (_syncRoot)
        {
            // Stores a copy, so later changes the caller makes to the object it passed in do not
            // reach the stored state.
            _snapshot = CloneSnapshot(snapshot);
        }
    }

    internal static SecondaryProfessionCatalogRuntimeSnapshot CloneSnapshot(
        SecondaryProfessionCatalogRuntimeSnapshot snapshot)
    {
        ArgumentNullException.ThrowIfNull(snapshot);

        // Normalizes as it copies: a blank or whitespace Source becomes "fallback", and a null
        // Version becomes empty. A blank LastError becomes null, and the other strings are
        // trimmed, so " remote " is stored as "remote".
        return new SecondaryProfessionCatalogRuntimeSnapshot
        {
            Source = string.IsNullOrWhiteSpace(snapshot.Source)
                ? "fallback"
                : snapshot.Source.Trim(),
            Version = snapshot.Version?.Trim() ?? string.Empty,
            PublishedAt = snapshot.PublishedAt,
            LoadedAt = snapshot.LoadedAt,
            IsStale = snapshot.IsStale,
            LastError = string.IsNullOrWhiteSpace(snapshot.LastError)
                ? null
                : snapshot.LastError.Trim(),
            Items = snapshot.Items.Select(CloneItem).ToList()
        };
    }

    internal static HeroSecondaryProfessionSettingConfiguration CloneItem(
        HeroSecondaryProfessionSettingConfiguration item)
    {
        ArgumentNullException.ThrowIfNull(item);

        // DefaultParameters is rebuilt with a case-insensitive comparer. Source keys that differ
        // only in case, such as "Size" and "size", make this copy throw. Each field constraint is
        // recreated as a new object.
        return new HeroSecondaryProfessionSettingConfiguration
        {
            Id = item.Id,
            Name = item.Name,
            Family = item.Family,
            PrimaryProfessionId = item.PrimaryProfessionId,
            Summary = item.Summary,
            Icon = item.Icon,
            SourceLabel = item.SourceLabel,
            SortOrder = item.SortOrder,
            SupportsImage = item.SupportsImage,
            CompatiblePrimaryFamilies = item.CompatiblePrimaryFamilies.ToList(),
            DefaultParameters = new Dictionary<string, string>(
                item.DefaultParameters,
                StringComparer.OrdinalIgnoreCase),
            FieldConstraints = item.FieldConstraints
                .Select(constraint => new HeroSecondaryProfessionFieldConstraintConfiguration
                {
                    Key = constraint.Key,
                    IsRequired = constraint.IsRequired,
                    IsReadOnly = constraint.IsReadOnly,
                    Description = constraint.Description
                })
                .ToList()
        };
    }

    /// <summary>
    /// Marked stale and given an error message, so consumers can tell the catalog has not yet been
    /// loaded.
    /// </summary>
    private static SecondaryProfessionCatalogRuntimeSnapshot CreateInitialSnapshot()
    {
        return new SecondaryProfessionCatalogRuntimeSnapshot
        {
            Source = "fallback",
            Version = string.Empty,
            LoadedAt = DateTimeOffset.UtcNow,
            IsStale = true,
            LastError = "Secondary profession catalog has not been initialized yet.",
            Items = new List<HeroSecondaryProfessionSettingConfiguration>()
        };
    }
}
