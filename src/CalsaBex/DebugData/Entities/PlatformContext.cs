/*
 * Maps one row of the PlatformContext table: a platform name, optional version and configuration
 * text, and a creation time.
 */
using LinqToDB.Mapping;
using ColumnAttribute = LinqToDB.Mapping.ColumnAttribute;
using TableAttribute = LinqToDB.Mapping.TableAttribute;
using NotNullAttribute = LinqToDB.Mapping.NotNullAttribute;
using NullableAttribute = LinqToDB.Mapping.NullableAttribute;

namespace CalsaBex.DebugData.Entities;

[Table("PlatformContext")]
public class PlatformContext
{
    [PrimaryKey, Identity, Column]
    public long Id { get; set; }

    /// <summary>
    /// Defaults to empty, so an unset name passes the NOT NULL column as an empty string.
    /// </summary>
    [Column, NotNull]
    public string Platform { get; set; } = string.Empty;

    [Column, Nullable]
    public string? Version { get; set; }

    [Column, Nullable]
    public string? Configuration { get; set; }

    /// <summary>
    /// Defaults to UTC creation time unless assigned.
    /// </summary>
    [Column, NotNull]
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
