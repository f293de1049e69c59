using Volo.Abp.Data;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore.Modeling;

namespace CalsaBex.Data.EntityFrameworkCore;

/// <summary>
/// DB context for sessions, their messages and content blocks, projects,
/// heroes, soul favorites and session state records.
/// </summary>
[ConnectionStringName("Default")]
[AutoConstructor]
public partial class CalsaBexDbContext : AbpDbContext<CalsaBexDbContext>
{
    /// <summary>
    /// Default PostgreSQL schema name for CalsaBex
    /// </summary>
    public const string DefaultSchema = "public";

    // Typed session store
    public DbSet<Session> Sessions { get; set; }

    /// <summary>
    /// Deprecated EF Core session message projection retained for legacy compatibility and migrations.
    /// Use <see cref="ISessionMessageStore"/> for new production message reads and writes.
    /// </summary>
    [Obsolete("Legacy EF Core session message persistence is deprecated. Use ISessionMessageStore for new message reads and writes.")]
    public DbSet<SessionMessage> SessionMessages { get; set; }

    // Projects
    public DbSet<Project> Projects { get; set; }

    // Hero roster
    public DbSet<Hero> Heroes { get; set; }

    // Per-user hero-soul favorite list
    public DbSet<UserSoulFavorite> UserSoulFavorites { get; set; }

    /// <summary>
    /// Deprecated EF Core content block projection retained for legacy compatibility and migrations.
    /// Use <see cref="ISessionMessageStore"/> for new production message reads and writes.
    /// </summary>
    [Obsolete("Legacy EF Core message content block persistence is deprecated. Use ISessionMessageStore for new message reads and writes.")]
    public DbSet<MessageContentBlock> MessageContentBlocks { get; set; }

    // Session state records (analytics snapshots with activity metrics)
    public DbSet<SessionStateRecord> SessionStateRecords { get; set; }

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        // The base call runs first so the Vogen converters registered below are added on top of
        // ABP's conventions rather than replaced by them.
        base.ConfigureConventions(configurationBuilder);

        // Register the EF converters of the Vogen value objects found in CalsaBex.Models.
        configurationBuilder.ApplyVogenEfConvertersFromAssembly(typeof(CalsaBex.Models.SessionId).Assembly);
    }

    /// <summary>
    /// The base call must come first because ABP configures its own entities there. The UTC loop
    /// below then also sees those entities.
    /// </summary>
    protected override void OnModelCreating(ModelBuilder builder)
    {
        base.OnModelCreating(builder);

        // Configure schema for PostgreSQL
        if (builder.IsUsingPostgreSql())
        {
            // Only PostgreSQL gets the schema. On other providers, such as SQLite, tables stay
            // unqualified.
            builder.HasDefaultSchema(DefaultSchema);
        }

        // ==========================================
        // Configure DateTime properties to use UTC
        // ==========================================
        // PostgreSQL timestamp with time zone requires DateTime.Kind == Utc
        // Install ValueConverter on all DateTime properties in all entities
        var utcConverter = new Microsoft.EntityFrameworkCore.Storage.ValueConversion.ValueConverter<DateTime, DateTime>(
            v => v.ToUniversalTime(),
            v => DateTime.SpecifyKind(v, DateTimeKind.Utc));

        // This runs after base.OnModelCreating but before the entity blocks below, so it only
        // reaches entity types the model already knows at this point. DateTime properties on
        // entities first discovered in the later Entity<T> calls are not reached by this loop.
        foreach (var entityType in builder.Model.GetEntityTypes())
        {
            // Nullable DateTime columns get the same non-nullable converter. EF passes null
            // through without calling it.
            var properties = entityType.GetProperties()
                .Where(p => p.ClrType == typeof(DateTime) || p.ClrType == typeof(DateTime?));

            foreach (var property in properties)
            {
                // Writes call ToUniversalTime, which treats an Unspecified Kind as local time and
                // shifts it. Reads stamp Kind as Utc without shifting, so values round-trip only
                // when they were written as Utc or Local.
                property.SetValueConverter(utcConverter);
            }
        }

        builder.Entity<Session>(b =>
        {
            b.ToTable("Sessions");
            b.ConfigureByConvention();

            // Pin the audit columns to their plain names.
            b.Property(x => x.CreationTime).HasColumnName("CreationTime");
            b.Property(x => x.CreatorId).HasColumnName("CreatorId");
            b.Property(x => x.LastModificationTime).HasColumnName("LastModificationTime");
            b.Property(x => x.LastModifierId).HasColumnName("LastModifierId");

            b.Property(x => x.Title).IsRequired().HasMaxLength(200);
            b.Property(x => x.Description).HasMaxLength(14000);
            // Stored as the enum member name, so renaming a member makes old rows unreadable,
            // while reordering the members is harmless.
            b.Property(x => x.Type).HasConversion<string>();
            b.Property(x => x.Code).IsRequired();
            b.Property(x => x.ProjectId).IsRequired();
            b.Property(x => x.LastActiveAt);
            b.Property(x => x.LastMessageAt);
            // Because true is the database default, EF omits a CLR false on insert, so the stored
            // value becomes true.
            b.Property(x => x.IsActive).HasDefaultValue(true);
            // CessionId is a nullable string-backed Vogen wrapper; the converter
            // pair round-trips null and the wrapped string content.
            b.Property(x => x.CessionId).HasConversion(
                id => id.HasValue ? id.Value.Value : null,
                value => string.IsNullOrEmpty(value) ? null : (CessionId?)CessionId.From(value));
            b.Property(x => x.ChatSettings).HasMaxLength(2000);
            b.Property(x => x.ProposalName).HasMaxLength(100);
            b.Property(x => x.ChiefComplaint).HasMaxLength(14000);

            // Session ids are assigned by the application. ValueGeneratedNever means EF inserts
            // the given id and never asks the database for one.
            b.HasKey(x => x.Id);
            // Store SessionId (string-backed Vogen) as TEXT. Configure the value converter
            // so EF doesn't attempt to read the value as bigint.
            b.Property(x => x.Id).HasConversion(
                id => id.Value,
                value => SessionId.From(value)).ValueGeneratedNever();

            b.HasIndex(x => x.ProjectId);
            b.HasIndex(x => x.Code);
            b.HasIndex(x => x.LastActiveAt);
            b.HasIndex(x => x.LastMessageAt);
            b.HasIndex(x => x.CessionId);
            // The filter leaves rows with a null ProposalName out of the index, so any number of
            // sessions per project may lack a name. Two sessions in one project may not share the
            // same non-null name.
            b.HasIndex(x => new { x.ProjectId, x.ProposalName }).IsUnique()
                .HasDatabaseName("IX_Sessions_ProjectId_ProposalName_NoCase")
                .HasFilter("\"ProposalName\" IS NOT NULL");

            // Deleting a project deletes its sessions.
            b.HasOne<Project>()
                .WithMany()
                .HasForeignKey(x => x.ProjectId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        builder.Entity<SessionMessage>(b => {
            b.ToTable("SessionMessages");
            b.ConfigureByConvention();
            b.Property(x => x.Type).HasConversion<string>();
            b.Property(x => x.Timestamp).IsRequired();
            b.Property(x => x.Model).HasMaxLength(100);
            b.Property(x => x.Provider).HasMaxLength(50);
            b.Property(x => x.Raw);
            b.Property(x => x.StructuredMetadataJson);
            // No converter is given here. The column type comes from the assembly-wide Vogen
            // converters registered in ConfigureConventions.
            b.Property(x => x.SessionId);  // Vogen converter auto-applies from assembly
            b.HasOne<Session>()
                .WithMany()
                .HasForeignKey(x => x.SessionId)
                .OnDelete(DeleteBehavior.Cascade);
            // This index serves ordered message reads within one session.
            b.HasIndex(x => new { x.SessionId, x.Timestamp });
            b.HasIndex(x => new { x.SessionId, x.Type });
            b.HasIndex(x => x.Provider);
        });

        // MessageContentBlock entity configuration
        builder.Entity<MessageContentBlock>(b => {
            b.ToTable("MessageContentBlocks");
            b.ConfigureByConvention();

            // TPH discriminator column, declared explicitly so the runtime
            // model and the migration snapshot agree on the column name.
            b.HasDiscriminator<string>("Discriminator")
                .HasValue<TextContentBlock>(nameof(TextContentBlock))
                .HasValue<ThinkingContentBlock>(nameof(ThinkingContentBlock))
                .HasValue<ToolUseContentBlock>(nameof(ToolUseContentBlock))
                .HasValue<ToolResultContentBlock>(nameof(ToolResultContentBlock))
                .HasValue<ImageContentBlock>(nameof(ImageContentBlock))
                .HasValue<DocumentContentBlock>(nameof(DocumentContentBlock))
                .HasValue<CodeExecutionBlock>(nameof(CodeExecutionBlock))
                .HasValue<ResultContentBlock>(nameof(ResultContentBlock));

            // The id is a string of at most 100 characters, not a generated number.
            b.Property(x => x.Id).IsRequired().HasMaxLength(100);
            // Stored as an int, so renumbering or reordering the enum members changes the meaning
            // of existing rows.
            b.Property(x => x.Type).HasConversion<int>();
            b.Property(x => x.Order).IsRequired();
            // The metadata column has no length limit.
            b.Property(x => x.MetadataJson);

            // Foreign key to SessionMessage (explicit configuration for TPH)
            b.HasOne<SessionMessage>()
                .WithMany(sm => sm.ContentBlocks)
                .HasForeignKey("MessageId")
                .IsRequired()
                .OnDelete(DeleteBehavior.Cascade);

            // Index for efficient retrieval by message and order
            b.HasIndex("MessageId", "Order");
            // Index for content block type queries
            b.HasIndex("Type");
        });

        // TextContentBlock configuration
        builder.Entity<TextContentBlock>(b =>
        {
            b.Property(x => x.Text).IsRequired();
            b.Property(x => x.Format).HasConversion<int>();
        });

        // ThinkingContentBlock configuration
        builder.Entity<ThinkingContentBlock>(b =>
        {
            b.Property(x => x.Content).IsRequired();
            // The database default is false, which applies only when EF leaves the column out of
            // the insert.
            b.Property(x => x.IsRedacted).HasDefaultValue(false);
            b.Property(x => x.Signature).HasMaxLength(500);
        });

        // ToolUseContentBlock configuration
        builder.Entity<ToolUseContentBlock>(b =>
        {
            b.Property(x => x.ToolName).IsRequired().HasMaxLength(100);
            b.Property(x => x.ToolId).IsRequired().HasMaxLength(100);
            b.Property(x => x.Parameters);
            b.HasIndex(x => x.ToolId);
        });

        // ToolResultContentBlock configuration
        builder.Entity<ToolResultContentBlock>(b =>
        {
            b.Property(x => x.ToolId).IsRequired().HasMaxLength(100);
            // The database default is false, which applies only when EF leaves the column out of
            // the insert.
            b.Property(x => x.IsError).HasDefaultValue(false);
            b.Property(x => x.Result);
            b.Property(x => x.ErrorMessage).HasMaxLength(1000);
            b.HasIndex(x => x.ToolId);
        });

        // ImageContentBlock configuration
        builder.Entity<ImageContentBlock>(b =>
        {
            b.Property(x => x.Source).IsRequired();
            b.Property(x => x.MediaType).IsRequired().HasMaxLength(100);
            b.Property(x => x.Detail).HasMaxLength(50);
            b.Property(x => x.Width);
            b.Property(x => x.Height);
            b.Property(x => x.AltText).HasMaxLength(500);
        });

        // DocumentContentBlock configuration
        builder.Entity<DocumentContentBlock>(b =>
        {
            b.Property(x => x.Source).IsRequired();
            b.Property(x => x.Title).HasMaxLength(500);
            b.Property(x => x.MediaType).IsRequired().HasMaxLength(100);
            b.Property(x => x.ExtractedText);
            b.Property(x => x.Size);
        });

        // CodeExecutionBlock configuration
        builder.Entity<CodeExecutionBlock>(b =>
        {
            b.Property(x => x.Code).IsRequired();
            b.Property(x => x.Language).IsRequired().HasMaxLength(50);
            b.Property(x => x.Output);
            b.Property(x => x.ErrorOutput);
            b.Property(x => x.ExitCode);
            b.Property(x => x.ExecutionTimeMs);
        });

        // ResultContentBlock configuration
        builder.Entity<ResultContentBlock>(b =>
        {
            b.Property(x => x.Subtype).IsRequired().HasMaxLength(100);
            b.Property(x => x.DurationMs).IsRequired();
            b.Property(x => x.DurationApiMs).IsRequired();
            b.Property(x => x.IsError).IsRequired();
            b.Property(x => x.NumTurns).IsRequired();
            b.Property(x => x.TotalCostUsd);
            b.Property(x => x.Usage);
            b.Property(x => x.Result);
        });

        // ==========================================
        // Project entity configuration
        // ==========================================
        builder.Entity<Project>(b =>
        {
            b.ToTable("Projects");
            b.ConfigureByConvention();

            // Unlike Session, the id is generated on add when it is left at its default.
            b.HasKey(x => x.Id);
            // Store ProjectId (Vogen-typed Guid underlying) as uuid. The explicit
            // configuration mirrors Session's Id pattern and makes the column type
            // obvious to a reader.
            b.Property(x => x.Id)
                .HasConversion(id => id.Value, value => ProjectId.From(value))
                .ValueGeneratedOnAdd();
            b.Property(x => x.Name).IsRequired().HasMaxLength(200);
            b.Property(x => x.NormalizedName).IsRequired().HasMaxLength(200);
            b.Property(x => x.Path).IsRequired().HasMaxLength(1000);
            b.Property(x => x.NormalizedPath).IsRequired().HasMaxLength(1000);
            b.Property(x => x.Description).HasMaxLength(1000);

            // Case-insensitive uniqueness on NormalizedName and NormalizedPath.
            b.HasIndex(x => x.NormalizedName).IsUnique();
            // The path gets its own unique index, so two projects can share neither a name nor a
            // path.
            b.HasIndex(x => x.NormalizedPath).IsUnique();
        });

        builder.Entity<Hero>(h => {
            h.ToTable("Heroes");
            h.ConfigureByConvention();

            h.HasKey(x => x.Id);
            // Store HeroId (Vogen-typed Guid underlying) as uuid. Mirrors the
            // ProjectId converter pattern and keeps the configuration aligned
            // with siblings (Project, Session).
            h.Property(x => x.Id)
                .HasConversion(id => id.Value, value => HeroId.From(value))
                .ValueGeneratedOnAdd();
            h.Property(x => x.Name).IsRequired().HasMaxLength(200);
            // Executor type stored as text.
            h.Property(x => x.ExecutorType)
                .HasConversion<string>()
                .IsRequired();
            h.Property(x => x.Icon).HasMaxLength(200);
            h.Property(x => x.Description).HasMaxLength(2000);
            h.Property(x => x.Soul).HasMaxLength(8_000);
            h.Property(x => x.SoulPath).HasMaxLength(2_000);
            h.Property(x => x.SoulCatalogId).HasMaxLength(64);
            h.Property(x => x.SoulDisplayName).HasMaxLength(200);
            h.Property(x => x.SoulStyleType).HasMaxLength(100);
            h.Property(x => x.SoulSummary).HasMaxLength(1_000);
            h.Property(x => x.Model).HasMaxLength(200);
            // Because true is the database default, EF omits a CLR false on insert, so the stored
            // value becomes true.
            h.Property(x => x.IsEnabled).HasDefaultValue(true);
            h.Property(x => x.IsBuiltIn).HasDefaultValue(false);
            h.Property(x => x.IsReadOnly).HasDefaultValue(false);
            h.Property(x => x.ConfigurationJson).IsRequired();
            h.Property(x => x.CliEquipmentId).IsRequired().HasMaxLength(200);
            h.Property(x => x.ModelEquipmentId).IsRequired().HasMaxLength(200);
            h.Property(x => x.StyleEquipmentId).HasMaxLength(200);
            // 0 is the database default, so heroes inserted without a sort order group at the
            // front.
            h.Property(x => x.SortOrder).HasDefaultValue(0);

            // Gamification growth columns — kept in the model but ignored on save.
            ConfigureLegacyGrowthColumn(h.Property(x => x.TotalExperience).HasDefaultValue(0L));
            ConfigureLegacyGrowthColumn(h.Property(x => x.CurrentLevel).HasDefaultValue(1));
            ConfigureLegacyGrowthColumn(h.Property(x => x.CurrentLevelStartExperience).HasDefaultValue(0L));
            ConfigureLegacyGrowthColumn(h.Property(x => x.NextLevelExperience).HasDefaultValue(0L));
            ConfigureLegacyGrowthColumn(h.Property(x => x.LastExperienceGain).HasDefaultValue(0L));
            ConfigureLegacyGrowthColumn(h.Property(x => x.LastExperienceGainAtUtc));

            // SourceHeroId is the built-in seed identity for fork metadata, stored as a
            // nullable uuid: nullable backing column, nullable stored primitive, nullable
            // Vogen wrapper.
            h.Property(x => x.SourceHeroId)
                .HasConversion(
                    value => value.HasValue ? (Guid?)value.Value.Value : (Guid?)null,
                    value => value.HasValue ? HeroId.From(value.Value) : (HeroId?)null);

            // Names must be unique across all heroes, forks included.
            h.HasIndex(x => x.Name).IsUnique();
            h.HasIndex(x => x.SortOrder);
            h.HasIndex(x => x.IsBuiltIn);
            h.HasIndex(x => x.ExecutorType);
            h.HasIndex(x => x.SoulCatalogId);
        });

        // UserSoulFavorite entity configuration
        builder.Entity<UserSoulFavorite>(b =>
        {
            b.ToTable("UserSoulFavorites");
            b.ConfigureByConvention();

            b.HasKey(x => x.Id);
            b.Property(x => x.UserId).IsRequired().HasMaxLength(64);
            b.Property(x => x.SoulCatalogId).IsRequired().HasMaxLength(64);

            // One favourite per user and soul. Adding the same pair twice fails at the database.
            b.HasIndex(x => new { x.UserId, x.SoulCatalogId }).IsUnique();
            // This single-column index overlaps the composite index above, which already starts
            // with UserId.
            b.HasIndex(x => x.UserId);
            b.HasIndex(x => x.SoulCatalogId);
        });

        // SessionStateRecord entity configuration
        builder.Entity<SessionStateRecord>(b =>
        {
            b.ToTable("SessionStateRecords");
            b.ConfigureByConvention();

            b.HasKey(x => x.Id);
            // The key is generated on add, unlike SessionId, which the caller must supply.
            b.Property(x => x.Id).ValueGeneratedOnAdd();
            b.Property(x => x.SessionId).IsRequired();
            b.Property(x => x.Status).HasConversion<string>();
            b.Property(x => x.RecordDate).IsRequired();
            b.Property(x => x.CreatedAt).IsRequired();

            // Unique index: one snapshot per session per status per day
            b.HasIndex(x => new { x.SessionId, x.Status, x.RecordDate }).IsUnique();
            // This index supports date-range scans that do not filter by session.
            b.HasIndex(x => x.RecordDate);
            b.HasIndex(x => x.SessionId);
        });
    }

    /// <summary>
    /// Marks a growth column read-only from EF's side, so it stays mapped for reads and migrations
    /// while SaveChanges never writes it.
    /// </summary>
    private static void ConfigureLegacyGrowthColumn<TProperty>(PropertyBuilder<TProperty> property)
    {
        // Ignore before save keeps EF from writing this column in INSERT statements, so new rows
        // get the database default. An explicitly set value is dropped, not an error.
        property.Metadata.SetBeforeSaveBehavior(Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Ignore);
        // Ignore after save also keeps the column out of UPDATE statements, so changes made in
        // memory are silently discarded. Reads still load whatever the database holds.
        property.Metadata.SetAfterSaveBehavior(Microsoft.EntityFrameworkCore.Metadata.PropertySaveBehavior.Ignore);
    }
}
