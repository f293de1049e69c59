/*
 * Defines LinqToDB row classes that map database tables column by column, and a static mapper that
 * rebuilds domain entities from those rows. Each ToEntity call works in three steps. It first
 * builds the entity through its constructor from the core values. It then writes the values the
 * constructor does not take through reflection. Last, ApplyAggregateMetadata restores the JSON
 * extra properties and the audit fields. Every ToEntity except the SessionStateRecord one uses
 * ApplyAggregateMetadata. Text columns holding enums, ids or JSON are parsed on the way in, and
 * stored times are relabelled as UTC.
 */
using System.Reflection;
using System.Text.Json;
using LinqToDB.Mapping;
using ColumnAttribute = LinqToDB.Mapping.ColumnAttribute;
using TableAttribute = LinqToDB.Mapping.TableAttribute;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.Data;

namespace CalsaBex.Data.Relational;

/// <summary>
/// Row for the Projects table. Every column name equals its property name, and Id is the Guid
/// primary key wrapped into a ProjectId on mapping.
/// </summary>
[Table(Name = "Projects")]
public sealed class ProjectRow
{
    [PrimaryKey]
    [Column(Name = "Id")]
    public Guid Id { get; set; }

    [Column(Name = "Name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Stored next to Name so that ToEntity can write it back over the value the Project
    /// constructor derives.
    /// </summary>
    [Column(Name = "NormalizedName")]
    public string NormalizedName { get; set; } = string.Empty;

    [Column(Name = "Path")]
    public string Path { get; set; } = string.Empty;

    [Column(Name = "NormalizedPath")]
    public string NormalizedPath { get; set; } = string.Empty;

    [Column(Name = "Description")]
    public string? Description { get; set; }

    /// <summary>
    /// Holds JSON text that DeserializeExtraProperties turns into the entity's extra property
    /// dictionary; null, blank or malformed text leaves that dictionary empty.
    /// </summary>
    [Column(Name = "ExtraProperties")]
    public string? ExtraProperties { get; set; }

    /// <summary>
    /// These audit columns recur on Heroes, Sessions and UserSoulFavorites and are all consumed by
    /// ApplyAggregateMetadata.
    /// </summary>
    [Column(Name = "ConcurrencyStamp")]
    public string? ConcurrencyStamp { get; set; }

    [Column(Name = "CreationTime")]
    public DateTime CreationTime { get; set; }

    [Column(Name = "CreatorId")]
    public Guid? CreatorId { get; set; }

    [Column(Name = "LastModificationTime")]
    public DateTime? LastModificationTime { get; set; }

    [Column(Name = "LastModifierId")]
    public Guid? LastModifierId { get; set; }
}

/// <summary>
/// Row for the Heroes table, read into a Hero by the ToEntity extension method below.
/// </summary>
[Table(Name = "Heroes")]
public sealed class HeroRow
{
    [PrimaryKey]
    [Column(Name = "Id")]
    public Guid Id { get; set; }

    [Column(Name = "Name")]
    public string Name { get; set; } = string.Empty;

    [Column(Name = "Icon")]
    public string? Icon { get; set; }

    [Column(Name = "Description")]
    public string? Description { get; set; }

    /// <summary>
    /// Holds an AIProviderType name; an unknown name makes Enum.Parse throw while mapping.
    /// </summary>
    [Column(Name = "ExecutorType")]
    public string ExecutorType { get; set; } = string.Empty;

    [Column(Name = "CliEquipmentId")]
    public string CliEquipmentId { get; set; } = string.Empty;

    [Column(Name = "ModelEquipmentId")]
    public string ModelEquipmentId { get; set; } = string.Empty;

    [Column(Name = "Soul")]
    public string? Soul { get; set; }

    [Column(Name = "SoulPath")]
    public string? SoulPath { get; set; }

    [Column(Name = "SoulCatalogId")]
    public string? SoulCatalogId { get; set; }

    [Column(Name = "SoulDisplayName")]
    public string? SoulDisplayName { get; set; }

    [Column(Name = "SoulStyleType")]
    public string? SoulStyleType { get; set; }

    [Column(Name = "SoulSummary")]
    public string? SoulSummary { get; set; }

    [Column(Name = "StyleEquipmentId")]
    public string? StyleEquipmentId { get; set; }

    [Column(Name = "Model")]
    public string? Model { get; set; }

    /// <summary>
    /// Defaults to an empty JSON object rather than an empty string.
    /// </summary>
    [Column(Name = "ConfigurationJson")]
    public string ConfigurationJson { get; set; } = "{}";

    [Column(Name = "IsEnabled")]
    public bool IsEnabled { get; set; }

    [Column(Name = "IsBuiltIn")]
    public bool IsBuiltIn { get; set; }

    [Column(Name = "IsReadOnly")]
    public bool IsReadOnly { get; set; }

    [Column(Name = "SortOrder")]
    public int SortOrder { get; set; }

    /// <summary>
    /// Null maps to no source hero; any other value is wrapped in a HeroId.
    /// </summary>
    [Column(Name = "SourceHeroId")]
    public Guid? SourceHeroId { get; set; }

    /// <summary>
    /// This and the following progress columns are not constructor arguments and are written onto
    /// the Hero by reflection after construction.
    /// </summary>
    [Column(Name = "TotalExperience")]
    public long TotalExperience { get; set; }

    [Column(Name = "CurrentLevel")]
    public int CurrentLevel { get; set; }

    [Column(Name = "CurrentLevelStartExperience")]
    public long CurrentLevelStartExperience { get; set; }

    [Column(Name = "NextLevelExperience")]
    public long NextLevelExperience { get; set; }

    [Column(Name = "LastExperienceGain")]
    public long LastExperienceGain { get; set; }

    /// <summary>
    /// Read back with its Kind set to Utc by NormalizeUtc; null stays null.
    /// </summary>
    [Column(Name = "LastExperienceGainAtUtc")]
    public DateTime? LastExperienceGainAtUtc { get; set; }

    [Column(Name = "ExtraProperties")]
    public string? ExtraProperties { get; set; }

    [Column(Name = "ConcurrencyStamp")]
    public string? ConcurrencyStamp { get; set; }

    [Column(Name = "CreationTime")]
    public DateTime CreationTime { get; set; }

    [Column(Name = "CreatorId")]
    public Guid? CreatorId { get; set; }

    [Column(Name = "LastModificationTime")]
    public DateTime? LastModificationTime { get; set; }

    [Column(Name = "LastModifierId")]
    public Guid? LastModifierId { get; set; }
}

/// <summary>
/// Row for the Sessions table. Unlike most rows here, its Id and ProjectId are strings; ProjectId
/// must hold Guid text for mapping to succeed.
/// </summary>
[Table(Name = "Sessions")]
public sealed class SessionRow
{
    [PrimaryKey]
    [Column(Name = "Id")]
    public string Id { get; set; } = string.Empty;

    [Column(Name = "Title")]
    public string Title { get; set; } = string.Empty;

    [Column(Name = "Description")]
    public string? Description { get; set; }

    /// <summary>
    /// Holds a SessionType name, parsed ignoring case.
    /// </summary>
    [Column(Name = "Type")]
    public string Type { get; set; } = string.Empty;

    /// <summary>
    /// Holds the numeric SessionStatus value, cast directly in ToEntity.
    /// </summary>
    [Column(Name = "Status")]
    public int Status { get; set; }

    /// <summary>
    /// Wrapped in a SessionCode by ToEntity.
    /// </summary>
    [Column(Name = "Code")]
    public int Code { get; set; }

    [Column(Name = "ProjectId")]
    public string ProjectId { get; set; } = string.Empty;

    [Column(Name = "LastActiveAt")]
    public DateTime? LastActiveAt { get; set; }

    [Column(Name = "LastMessageAt")]
    public DateTime? LastMessageAt { get; set; }

    [Column(Name = "IsActive")]
    public bool IsActive { get; set; }

    /// <summary>
    /// Null, empty or whitespace-only text maps to no CessionId.
    /// </summary>
    [Column(Name = "CessionId")]
    public string? CessionId { get; set; }

    [Column(Name = "ChatSettings")]
    public string? ChatSettings { get; set; }

    [Column(Name = "ProposalName")]
    public string? ProposalName { get; set; }

    [Column(Name = "ChiefComplaint")]
    public string? ChiefComplaint { get; set; }

    [Column(Name = "EnableIndependentWorkspace")]
    public bool EnableIndependentWorkspace { get; set; }

    [Column(Name = "BaseBranch")]
    public string? BaseBranch { get; set; }

    [Column(Name = "WorkingDirectory")]
    public string? WorkingDirectory { get; set; }

    [Column(Name = "Metadata")]
    public string? Metadata { get; set; }

    [Column(Name = "ExtraProperties")]
    public string? ExtraProperties { get; set; }

    [Column(Name = "ConcurrencyStamp")]
    public string? ConcurrencyStamp { get; set; }

    [Column(Name = "CreationTime")]
    public DateTime CreationTime { get; set; }

    [Column(Name = "CreatorId")]
    public Guid? CreatorId { get; set; }

    [Column(Name = "LastModificationTime")]
    public DateTime? LastModificationTime { get; set; }

    [Column(Name = "LastModifierId")]
    public Guid? LastModifierId { get; set; }
}

/// <summary>
/// Row for UserSoulFavorites; its id, user and catalog values go straight into the entity
/// constructor without wrapper types.
/// </summary>
[Table(Name = "UserSoulFavorites")]
public sealed class UserSoulFavoriteRow
{
    [PrimaryKey]
    [Column(Name = "Id")]
    public Guid Id { get; set; }

    [Column(Name = "UserId")]
    public string UserId { get; set; } = string.Empty;

    [Column(Name = "SoulCatalogId")]
    public string SoulCatalogId { get; set; } = string.Empty;

    [Column(Name = "ExtraProperties")]
    public string? ExtraProperties { get; set; }

    [Column(Name = "ConcurrencyStamp")]
    public string? ConcurrencyStamp { get; set; }

    [Column(Name = "CreationTime")]
    public DateTime CreationTime { get; set; }

    [Column(Name = "CreatorId")]
    public Guid? CreatorId { get; set; }

    [Column(Name = "LastModificationTime")]
    public DateTime? LastModificationTime { get; set; }

    [Column(Name = "LastModifierId")]
    public Guid? LastModifierId { get; set; }
}

/// <summary>
/// Row for SessionStateRecords. It has no ExtraProperties, concurrency or audit columns, so its
/// mapping skips ApplyAggregateMetadata.
/// </summary>
[Table(Name = "SessionStateRecords")]
public sealed class SessionStateRecordRow
{
    [PrimaryKey]
    [Column(Name = "Id")]
    public Guid Id { get; set; }

    /// <summary>
    /// Typed as Guid here, while Sessions.Id and SessionMessages.SessionId are stored as strings.
    /// </summary>
    [Column(Name = "SessionId")]
    public Guid SessionId { get; set; }

    /// <summary>
    /// Holds a SessionStatus name rather than a number.
    /// </summary>
    [Column(Name = "Status")]
    public string Status { get; set; } = string.Empty;

    [Column(Name = "RecordDate")]
    public DateTime RecordDate { get; set; }

    [Column(Name = "CreatedAt")]
    public DateTime CreatedAt { get; set; }
}

/// <summary>
/// Maps only the key of a session message and the string id of its session.
/// </summary>
[Table(Name = "SessionMessages")]
public sealed class SessionMessageRow
{
    [PrimaryKey]
    [Column(Name = "Id")]
    public Guid Id { get; set; }

    [Column(Name = "SessionId")]
    public string SessionId { get; set; } = string.Empty;
}

/// <summary>
/// Maps only the string key of a content block and the Guid of the message it belongs to.
/// </summary>
[Table(Name = "MessageContentBlocks")]
public sealed class MessageContentBlockRow
{
    [PrimaryKey]
    [Column(Name = "Id")]
    public string Id { get; set; } = string.Empty;

    [Column(Name = "MessageId")]
    public Guid MessageId { get; set; }
}

/// <summary>
/// Turns rows into domain entities. Constructor arguments come first, and values without a
/// constructor slot are then written through reflection, so the row's values are the ones each
/// entity ends with.
/// </summary>
public static class LinqToDbRelationalEntityMapper
{
    /// <summary>
    /// Web defaults match property names case-insensitively and accept numbers written as strings.
    /// Values typed as object come back as JsonElement, not as CLR primitives.
    /// </summary>
    private static readonly JsonSerializerOptions JsonSerializerOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Builds a Project. The stored normalized name and path overwrite the constructor's versions
    /// before the audit metadata is applied.
    /// </summary>
    public static Project ToEntity(ProjectRow row)
    {
        // The stored normalized values are written after construction, so the row's values replace
        // whatever the constructor derived.
        var entity = new Project(ProjectId.From(row.Id), row.Name, row.Path, row.Description);
        // SetProperty silently skips a name the Project type lacks, so renaming NormalizedName on
        // the entity would stop this value being restored without any error.
        SetProperty(entity, nameof(Project.NormalizedName), row.NormalizedName);
        SetProperty(entity, nameof(Project.NormalizedPath), row.NormalizedPath);
        ApplyAggregateMetadata(entity, row.ExtraProperties, row.ConcurrencyStamp, row.CreationTime, row.CreatorId,
            row.LastModificationTime, row.LastModifierId);
        return entity;
    }

    /// <summary>
    /// Declared as an extension method, so it can be called as row.ToEntity() as well as in the
    /// static form used by the other overloads.
    /// </summary>
    public static Hero ToEntity(this HeroRow row)
    {
        // Enum.Parse throws on an unknown ExecutorType name, so one bad row fails the whole
        // mapping. Matching ignores case: "claude" and "Claude" parse alike.
        var entity = new Hero(
            HeroId.From(row.Id),
            row.Name,
            Enum.Parse<AIProviderType>(row.ExecutorType, ignoreCase: true),
            row.IsEnabled,
            row.CliEquipmentId,
            row.ModelEquipmentId,
            row.StyleEquipmentId,
            row.ConfigurationJson,
            row.Icon,
            row.Description,
            row.Soul,
            row.SoulCatalogId,
            row.SoulDisplayName,
            row.SoulStyleType,
            row.SoulSummary,
            row.Model,
            row.IsBuiltIn,
            row.IsReadOnly,
            row.SortOrder,
            row.SourceHeroId == null ? null : HeroId.From(row.SourceHeroId.Value),
            row.SoulPath);
        // Progress fields are not constructor parameters, so they are restored afterwards through
        // reflection, including non-public setters.
        SetProperty(entity, nameof(Hero.TotalExperience), row.TotalExperience);
        SetProperty(entity, nameof(Hero.CurrentLevel), row.CurrentLevel);
        SetProperty(entity, nameof(Hero.CurrentLevelStartExperience), row.CurrentLevelStartExperience);
        SetProperty(entity, nameof(Hero.NextLevelExperience), row.NextLevelExperience);
        SetProperty(entity, nameof(Hero.LastExperienceGain), row.LastExperienceGain);
        // Relabelled as UTC before assignment, matching how every other stored time in this mapper
        // is read.
        SetProperty(entity, nameof(Hero.LastExperienceGainAtUtc), NormalizeUtc(row.LastExperienceGainAtUtc));
        ApplyAggregateMetadata(entity, row.ExtraProperties, row.ConcurrencyStamp, row.CreationTime, row.CreatorId,
            row.LastModificationTime, row.LastModifierId);
        return entity;
    }

    /// <summary>
    /// Builds a Session from the row. ProjectId and Type are parsed here and throw on bad text;
    /// status, activity, times and optional settings are set after construction.
    /// </summary>
    public static Session ToEntity(SessionRow row)
    {
        // Guid.Parse throws FormatException when the stored ProjectId text is not a valid Guid.
        var entity = new Session(
            SessionId.From(row.Id),
            ProjectId.From(Guid.Parse(row.ProjectId)),
            SessionCode.From(row.Code),
            row.Title,
            Enum.Parse<SessionType>(row.Type, ignoreCase: true),
            row.Description,
            row.ChiefComplaint);
        // A plain cast does not validate. An out-of-range number becomes an undefined
        // SessionStatus instead of failing.
        entity.SetStatus((SessionStatus)row.Status);
        // Activity is restored through its setter method after the status, in the same order the
        // row fields are read.
        entity.SetIsActive(row.IsActive);
        entity.LastActiveAt = NormalizeUtc(row.LastActiveAt);
        entity.LastMessageAt = NormalizeUtc(row.LastMessageAt);
        // A blank or whitespace-only value becomes null rather than an empty id.
        entity.CessionId = string.IsNullOrWhiteSpace(row.CessionId)
            ? null
            : Models.CessionId.From(row.CessionId);
        // The remaining optional values are copied unchanged; null stays null.
        entity.ChatSettings = row.ChatSettings;
        entity.ProposalName = row.ProposalName;
        entity.EnableIndependentWorkspace = row.EnableIndependentWorkspace;
        entity.BaseBranch = row.BaseBranch;
        entity.WorkingDirectory = row.WorkingDirectory;
        entity.Metadata = row.Metadata;
        // Applied last, so the row's audit values replace anything the constructor or the earlier
        // setters may have set on those properties.
        ApplyAggregateMetadata(entity, row.ExtraProperties, row.ConcurrencyStamp, row.CreationTime, row.CreatorId,
            row.LastModificationTime, row.LastModifierId);
        return entity;
    }

    public static UserSoulFavorite ToEntity(UserSoulFavoriteRow row)
    {
        // The constructor takes the raw Guid and strings directly, and only audit metadata is
        // added afterwards.
        var entity = new UserSoulFavorite(row.Id, row.UserId, row.SoulCatalogId);
        ApplyAggregateMetadata(entity, row.ExtraProperties, row.ConcurrencyStamp, row.CreationTime, row.CreatorId,
            row.LastModificationTime, row.LastModifierId);
        return entity;
    }

    /// <summary>
    /// Builds a SessionStateRecord with both times relabelled as UTC. CreatedAt is set by the
    /// object initializer after the constructor runs.
    /// </summary>
    public static SessionStateRecord ToEntity(SessionStateRecordRow row)
    {
        // Here the status is stored by name and parsed ignoring case, unlike Sessions, which
        // stores it as a number.
        return new SessionStateRecord(
            row.Id,
            row.SessionId,
            Enum.Parse<SessionStatus>(row.Status, ignoreCase: true),
            NormalizeUtc(row.RecordDate))
        {
            CreatedAt = NormalizeUtc(row.CreatedAt)
        };
    }

    /// <summary>
    /// The concurrency stamp is overwritten only when the row supplies one; all other audit fields
    /// are always overwritten, nulls included.
    /// </summary>
    private static void ApplyAggregateMetadata(
        object entity,
        string? extraPropertiesJson,
        string? concurrencyStamp,
        DateTime creationTime,
        Guid? creatorId,
        DateTime? lastModificationTime,
        Guid? lastModifierId)
    {
        // Extra properties are restored first; the audit fields follow as separate reflection
        // writes.
        ApplyExtraProperties(entity, extraPropertiesJson);
        // Property names are passed as strings because the target is typed as object; an entity
        // lacking one of these names simply keeps its own value.
        SetProperty(entity, "CreationTime", NormalizeUtc(creationTime));
        SetProperty(entity, "CreatorId", creatorId);
        SetProperty(entity, "LastModificationTime", NormalizeUtc(lastModificationTime));
        SetProperty(entity, "LastModifierId", lastModifierId);
        // When the stamp is null, the value the entity's constructor produced stays in place.
        if (concurrencyStamp != null)
        {
            SetProperty(entity, "ConcurrencyStamp", concurrencyStamp);
        }
    }

    private static void ApplyExtraProperties(object entity, string? extraPropertiesJson)
    {
        // Looks up the property by name, including non-public ones. Entities without it are left
        // untouched.
        var property = entity.GetType().GetProperty("ExtraProperties",
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // Entities without an ExtraProperties property get no extra properties and raise no error.
        if (property == null)
        {
            return;
        }

        // An existing dictionary is reused but cleared, so values set by the constructor never mix
        // with stored ones.
        if (property.GetValue(entity) is not ExtraPropertyDictionary dictionary)
        {
            // Used when the entity holds no ExtraPropertyDictionary, typically when the property
            // is null, so later reads find an instance rather than null.
            dictionary = new ExtraPropertyDictionary();
            property.SetValue(entity, dictionary);
        }
        else
        {
            dictionary.Clear();
        }

        // Keys are copied one at a time into the entity's own dictionary rather than replacing it
        // with the deserialized instance.
        foreach (var (key, value) in DeserializeExtraProperties(extraPropertiesJson))
        {
            dictionary[key] = value;
        }
    }

    /// <summary>
    /// Values typed as object come back as JsonElement. For example, {"score":5} yields key "score"
    /// holding a JsonElement number 5, not an int.
    /// </summary>
    private static ExtraPropertyDictionary DeserializeExtraProperties(string? extraPropertiesJson)
    {
        // Null, blank, the literal null, and malformed JSON all yield an empty set instead of an
        // error. The bad text is discarded.
        if (string.IsNullOrWhiteSpace(extraPropertiesJson))
        {
            return new ExtraPropertyDictionary();
        }

        try
        {
            // Deserialize returns null for the JSON literal null, and the ?? turns that into an
            // empty dictionary.
            return JsonSerializer.Deserialize<ExtraPropertyDictionary>(extraPropertiesJson, JsonSerializerOptions)
                ?? new ExtraPropertyDictionary();
        }
        catch (JsonException)
        {
            // Only JsonException is caught; any other exception from deserialization still reaches
            // the caller.
            return new ExtraPropertyDictionary();
        }
    }

    /// <summary>
    /// SpecifyKind relabels without converting. A Local 10:00 stays 10:00, now marked Utc, so
    /// stored values must already be UTC.
    /// </summary>
    private static DateTime NormalizeUtc(DateTime value)
    {
        // Only Kind changes and the ticks stay the same. A value read as Unspecified 08:30 is
        // returned as Utc 08:30.
        return value.Kind == DateTimeKind.Utc
            ? value
            : DateTime.SpecifyKind(value, DateTimeKind.Utc);
    }

    /// <summary>
    /// Null stays null; other values follow the same relabelling as the non-nullable overload.
    /// </summary>
    private static DateTime? NormalizeUtc(DateTime? value)
    {
        // The first test is false for null, and the HasValue check then returns null without
        // calling SpecifyKind.
        return value?.Kind == DateTimeKind.Utc
            ? value
            : value.HasValue
                ? DateTime.SpecifyKind(value.Value, DateTimeKind.Utc)
                : null;
    }

    /// <summary>
    /// A missing property is skipped silently, but a property with no setter at all makes SetValue
    /// throw.
    /// </summary>
    private static void SetProperty(object target, string propertyName, object? value)
    {
        // Non-public setters are reached through the binding flags, so private-set domain
        // properties can be restored. The value must be assignable to the property type: passing a
        // long for an int property makes SetValue throw ArgumentException.
        target.GetType().GetProperty(propertyName,
            BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.SetValue(target, value);
    }
}
