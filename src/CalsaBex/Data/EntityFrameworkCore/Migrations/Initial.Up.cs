/*
 * Creates the full SQLite schema of an empty database in one pass: eight tables first, then all
 * their indexes. Each table that a foreign key points at comes before the table holding the key,
 * in the order Projects, Sessions, SessionMessages, MessageContentBlocks, Citation. SQLite has no
 * separate Guid, date or bool types, so Guids and dates are stored as TEXT and flags and counts as
 * INTEGER. Deleting a project cascades to its sessions, their messages and those messages' content
 * blocks. Citations, session state records and soul favorites are outside that chain.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace CalsaBex.Data.EntityFrameworkCore.Migrations
{
    /// <summary>
    /// Creates the SQLite schema of CalsaBexDbContext on an empty database (generated from the model).
    /// The session concurrency stamp is nullable: sessions inserted directly through linq2db carry none.
    /// </summary>
    public partial class Initial
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Heroes gives the level columns defaults (level 1, every experience counter 0),
            // IsEnabled true and the other flags false, so an insert that omits them still meets
            // NOT NULL. The other NOT NULL columns, such as ConcurrencyStamp and ExtraProperties,
            // have no default and must be supplied. As in every table here, SQLite does not
            // enforce maxLength and stores TEXT of any length.
            migrationBuilder.CreateTable(
                name: "Heroes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Icon = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Description = table.Column<string>(type: "TEXT", maxLength: 2000, nullable: true),
                    ExecutorType = table.Column<string>(type: "TEXT", nullable: false),
                    CliEquipmentId = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    ModelEquipmentId = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    StyleEquipmentId = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    Soul = table.Column<string>(type: "TEXT", maxLength: 8000, nullable: true),
                    SoulPath = table.Column<string>(type: "TEXT", maxLength: 2000, nullable: true),
                    SoulCatalogId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: true),
                    SoulDisplayName = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    SoulStyleType = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    SoulSummary = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    Model = table.Column<string>(type: "TEXT", maxLength: 200, nullable: true),
                    ConfigurationJson = table.Column<string>(type: "TEXT", nullable: false),
                    IsEnabled = table.Column<bool>(type: "INTEGER", nullable: false, defaultValue: true),
                    IsBuiltIn = table.Column<bool>(type: "INTEGER", nullable: false, defaultValue: false),
                    IsReadOnly = table.Column<bool>(type: "INTEGER", nullable: false, defaultValue: false),
                    SortOrder = table.Column<int>(type: "INTEGER", nullable: false, defaultValue: 0),
                    SourceHeroId = table.Column<Guid>(type: "TEXT", nullable: true),
                    TotalExperience = table.Column<long>(type: "INTEGER", nullable: false, defaultValue: 0L),
                    CurrentLevel = table.Column<int>(type: "INTEGER", nullable: false, defaultValue: 1),
                    CurrentLevelStartExperience = table.Column<long>(type: "INTEGER", nullable: false, defaultValue: 0L),
                    NextLevelExperience = table.Column<long>(type: "INTEGER", nullable: false, defaultValue: 0L),
                    LastExperienceGain = table.Column<long>(type: "INTEGER", nullable: false, defaultValue: 0L),
                    LastExperienceGainAtUtc = table.Column<DateTime>(type: "TEXT", nullable: true),
                    ExtraProperties = table.Column<string>(type: "TEXT", nullable: false),
                    ConcurrencyStamp = table.Column<string>(type: "TEXT", nullable: false),
                    CreationTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatorId = table.Column<Guid>(type: "TEXT", nullable: true),
                    LastModificationTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LastModifierId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Hero ids are Guids stored as TEXT, which the database does not generate, so
                    // each insert supplies one.
                    table.PrimaryKey("PK_Heroes", x => x.Id);
                });

            // Projects keeps each name and path twice. Uniqueness is enforced only on the
            // Normalized columns, so whatever normalization the writer applies decides which names
            // count as equal.
            migrationBuilder.CreateTable(
                name: "Projects",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    Name = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    NormalizedName = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Path = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: false),
                    NormalizedPath = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    ExtraProperties = table.Column<string>(type: "TEXT", nullable: false),
                    ConcurrencyStamp = table.Column<string>(type: "TEXT", nullable: false),
                    CreationTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatorId = table.Column<Guid>(type: "TEXT", nullable: true),
                    LastModificationTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LastModifierId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Projects", x => x.Id);
                });

            // Session state records have no foreign key: SessionId is typed Guid here, whereas
            // Sessions.Id is a string, and nothing removes these rows when a session is deleted.
            migrationBuilder.CreateTable(
                name: "SessionStateRecords",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SessionId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Status = table.Column<string>(type: "TEXT", nullable: false),
                    RecordDate = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_SessionStateRecords", x => x.Id);
                });

            // Soul favorites refer to users and catalog souls by plain text ids, with no foreign
            // keys. The catalog id has the same declared length as Heroes.SoulCatalogId.
            migrationBuilder.CreateTable(
                name: "UserSoulFavorites",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    UserId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    SoulCatalogId = table.Column<string>(type: "TEXT", maxLength: 64, nullable: false),
                    ExtraProperties = table.Column<string>(type: "TEXT", nullable: false),
                    ConcurrencyStamp = table.Column<string>(type: "TEXT", nullable: false),
                    CreationTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatorId = table.Column<Guid>(type: "TEXT", nullable: true),
                    LastModificationTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LastModifierId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UserSoulFavorites", x => x.Id);
                });

            // Sessions uses a string primary key, unlike the Guid keys elsewhere, so
            // SessionMessages.SessionId, its one foreign key, is a string too. IsActive defaults
            // to true, but EnableIndependentWorkspace has no default and must always be written.
            migrationBuilder.CreateTable(
                name: "Sessions",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    ProjectId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Code = table.Column<int>(type: "INTEGER", nullable: false),
                    Title = table.Column<string>(type: "TEXT", maxLength: 200, nullable: false),
                    Description = table.Column<string>(type: "TEXT", maxLength: 14000, nullable: true),
                    Type = table.Column<string>(type: "TEXT", nullable: false),
                    Status = table.Column<int>(type: "INTEGER", nullable: false),
                    IsActive = table.Column<bool>(type: "INTEGER", nullable: false, defaultValue: true),
                    LastActiveAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LastMessageAt = table.Column<DateTime>(type: "TEXT", nullable: true),
                    CessionId = table.Column<string>(type: "TEXT", nullable: true),
                    ChatSettings = table.Column<string>(type: "TEXT", maxLength: 2000, nullable: true),
                    ProposalName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    ChiefComplaint = table.Column<string>(type: "TEXT", maxLength: 14000, nullable: true),
                    EnableIndependentWorkspace = table.Column<bool>(type: "INTEGER", nullable: false),
                    BaseBranch = table.Column<string>(type: "TEXT", nullable: true),
                    WorkingDirectory = table.Column<string>(type: "TEXT", nullable: true),
                    Metadata = table.Column<string>(type: "TEXT", nullable: true),
                    ExtraProperties = table.Column<string>(type: "TEXT", nullable: false),
                    ConcurrencyStamp = table.Column<string>(type: "TEXT", nullable: true),
                    CreationTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatorId = table.Column<Guid>(type: "TEXT", nullable: true),
                    LastModificationTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LastModifierId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Sessions", x => x.Id);
                    // Deleting a project deletes its sessions, and through the keys below it also
                    // deletes their messages and content blocks.
                    table.ForeignKey(
                        name: "FK_Sessions_Projects_ProjectId",
                        column: x => x.ProjectId,
                        principalTable: "Projects",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Unlike sessions and projects, messages have no ConcurrencyStamp or ExtraProperties
            // column. Model, Provider and Raw must be non-null on every insert.
            migrationBuilder.CreateTable(
                name: "SessionMessages",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "TEXT", nullable: false),
                    SessionId = table.Column<string>(type: "TEXT", nullable: false),
                    Type = table.Column<string>(type: "TEXT", nullable: false),
                    Mode = table.Column<int>(type: "INTEGER", nullable: false),
                    IsResultMessage = table.Column<bool>(type: "INTEGER", nullable: false),
                    Timestamp = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Model = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Provider = table.Column<string>(type: "TEXT", maxLength: 50, nullable: false),
                    Raw = table.Column<string>(type: "TEXT", nullable: false),
                    StructuredMetadataJson = table.Column<string>(type: "TEXT", nullable: true),
                    CreationTime = table.Column<DateTime>(type: "TEXT", nullable: false),
                    CreatorId = table.Column<Guid>(type: "TEXT", nullable: true),
                    LastModificationTime = table.Column<DateTime>(type: "TEXT", nullable: true),
                    LastModifierId = table.Column<Guid>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // Message ids are Guids, while the session a message belongs to is keyed by a
                    // string.
                    table.PrimaryKey("PK_SessionMessages", x => x.Id);
                    // Removing a session removes its messages, which in turn removes their content
                    // blocks.
                    table.ForeignKey(
                        name: "FK_SessionMessages_Sessions_SessionId",
                        column: x => x.SessionId,
                        principalTable: "Sessions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // All content block kinds share this one table (table-per-hierarchy). Discriminator
            // names the kind, and the base columns Id, Type, Order, MetadataJson, Discriminator
            // and MessageId are required. Every kind-specific column is nullable because the other
            // kinds leave it empty. Where two kinds have a property with the same name, one of
            // them gets a column prefixed with its type name, as with DocumentContentBlock_Source
            // beside Source. The result-block columns, Subtype through Result, match the fields of
            // ResultMessage, with Usage kept as text.
            migrationBuilder.CreateTable(
                name: "MessageContentBlocks",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", maxLength: 100, nullable: false),
                    Type = table.Column<int>(type: "INTEGER", nullable: false),
                    Order = table.Column<int>(type: "INTEGER", nullable: false),
                    MetadataJson = table.Column<string>(type: "TEXT", nullable: false),
                    Discriminator = table.Column<string>(type: "TEXT", maxLength: 34, nullable: false),
                    MessageId = table.Column<Guid>(type: "TEXT", nullable: false),
                    Code = table.Column<string>(type: "TEXT", nullable: true),
                    Language = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Output = table.Column<string>(type: "TEXT", nullable: true),
                    ErrorOutput = table.Column<string>(type: "TEXT", nullable: true),
                    ExitCode = table.Column<int>(type: "INTEGER", nullable: true),
                    ExecutionTimeMs = table.Column<long>(type: "INTEGER", nullable: true),
                    DocumentContentBlock_Source = table.Column<string>(type: "TEXT", nullable: true),
                    Title = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    DocumentContentBlock_MediaType = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    ExtractedText = table.Column<string>(type: "TEXT", nullable: true),
                    Size = table.Column<long>(type: "INTEGER", nullable: true),
                    Source = table.Column<string>(type: "TEXT", nullable: true),
                    MediaType = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Detail = table.Column<string>(type: "TEXT", maxLength: 50, nullable: true),
                    Width = table.Column<int>(type: "INTEGER", nullable: true),
                    Height = table.Column<int>(type: "INTEGER", nullable: true),
                    AltText = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    Subtype = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    DurationMs = table.Column<int>(type: "INTEGER", nullable: true),
                    DurationApiMs = table.Column<int>(type: "INTEGER", nullable: true),
                    IsError = table.Column<bool>(type: "INTEGER", nullable: true),
                    NumTurns = table.Column<int>(type: "INTEGER", nullable: true),
                    TotalCostUsd = table.Column<double>(type: "REAL", nullable: true),
                    Usage = table.Column<string>(type: "TEXT", nullable: true),
                    Result = table.Column<string>(type: "TEXT", nullable: true),
                    Text = table.Column<string>(type: "TEXT", nullable: true),
                    Format = table.Column<int>(type: "INTEGER", nullable: true),
                    Content = table.Column<string>(type: "TEXT", nullable: true),
                    IsRedacted = table.Column<bool>(type: "INTEGER", nullable: true, defaultValue: false),
                    Signature = table.Column<string>(type: "TEXT", maxLength: 500, nullable: true),
                    ToolId = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    ToolResultContentBlock_IsError = table.Column<bool>(type: "INTEGER", nullable: true, defaultValue: false),
                    ToolResultContentBlock_Result = table.Column<string>(type: "TEXT", nullable: true),
                    ErrorMessage = table.Column<string>(type: "TEXT", maxLength: 1000, nullable: true),
                    ToolName = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    ToolUseContentBlock_ToolId = table.Column<string>(type: "TEXT", maxLength: 100, nullable: true),
                    Parameters = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // The database does not generate these TEXT keys; every insert supplies its
                    // block id.
                    table.PrimaryKey("PK_MessageContentBlocks", x => x.Id);
                    // Deleting a message removes its blocks. Citations pointing at those blocks
                    // are not part of this cascade.
                    table.ForeignKey(
                        name: "FK_MessageContentBlocks_SessionMessages_MessageId",
                        column: x => x.MessageId,
                        principalTable: "SessionMessages",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Citations hang off content blocks through two nullable keys, one for document blocks
            // and one for text blocks. Neither key declares an ON DELETE action. The table has no
            // audit or concurrency columns.
            migrationBuilder.CreateTable(
                name: "Citation",
                columns: table => new
                {
                    Id = table.Column<string>(type: "TEXT", nullable: false),
                    Type = table.Column<string>(type: "TEXT", nullable: false),
                    Title = table.Column<string>(type: "TEXT", nullable: true),
                    Url = table.Column<string>(type: "TEXT", nullable: true),
                    MetadataJson = table.Column<string>(type: "TEXT", nullable: true),
                    DocumentContentBlockId = table.Column<string>(type: "TEXT", nullable: true),
                    TextContentBlockId = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Citation", x => x.Id);
                    table.ForeignKey(
                        name: "FK_Citation_MessageContentBlocks_DocumentContentBlockId",
                        column: x => x.DocumentContentBlockId,
                        principalTable: "MessageContentBlocks",
                        principalColumn: "Id");
                    table.ForeignKey(
                        name: "FK_Citation_MessageContentBlocks_TextContentBlockId",
                        column: x => x.TextContentBlockId,
                        principalTable: "MessageContentBlocks",
                        principalColumn: "Id");
                });

            // These two indexes cover the citation foreign keys, so finding the citations of a
            // block needs no table scan.
            migrationBuilder.CreateIndex(
                name: "IX_Citation_DocumentContentBlockId",
                table: "Citation",
                column: "DocumentContentBlockId");

            migrationBuilder.CreateIndex(
                name: "IX_Citation_TextContentBlockId",
                table: "Citation",
                column: "TextContentBlockId");

            // Heroes are also indexed by executor type, built-in flag and sort order; none of
            // these indexes is unique.
            migrationBuilder.CreateIndex(
                name: "IX_Heroes_ExecutorType",
                table: "Heroes",
                column: "ExecutorType");

            migrationBuilder.CreateIndex(
                name: "IX_Heroes_IsBuiltIn",
                table: "Heroes",
                column: "IsBuiltIn");

            // Hero names are the only unique column in Heroes. With SQLite's default BINARY
            // collation the comparison is case-sensitive, so 'Scout' and 'scout' can both exist.
            migrationBuilder.CreateIndex(
                name: "IX_Heroes_Name",
                table: "Heroes",
                column: "Name",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Heroes_SortOrder",
                table: "Heroes",
                column: "SortOrder");

            // SoulCatalogId is nullable and indexed without uniqueness, so many heroes may share a
            // catalog soul and many may have none.
            migrationBuilder.CreateIndex(
                name: "IX_Heroes_SoulCatalogId",
                table: "Heroes",
                column: "SoulCatalogId");

            // Because it leads with MessageId, this composite also serves the foreign-key lookup
            // and returns a message's blocks in Order sequence. It is not unique, so two blocks of
            // one message may share an Order value.
            migrationBuilder.CreateIndex(
                name: "IX_MessageContentBlocks_MessageId_Order",
                table: "MessageContentBlocks",
                columns: new[] { "MessageId", "Order" });

            // ToolId and ToolUseContentBlock_ToolId hold the same-named property of two block
            // kinds in separate columns, so each has its own index for looking blocks up by tool
            // id.
            migrationBuilder.CreateIndex(
                name: "IX_MessageContentBlocks_ToolId",
                table: "MessageContentBlocks",
                column: "ToolId");

            migrationBuilder.CreateIndex(
                name: "IX_MessageContentBlocks_ToolUseContentBlock_ToolId",
                table: "MessageContentBlocks",
                column: "ToolUseContentBlock_ToolId");

            // Filtering by block kind through the integer Type column uses this index;
            // Discriminator itself has no index.
            migrationBuilder.CreateIndex(
                name: "IX_MessageContentBlocks_Type",
                table: "MessageContentBlocks",
                column: "Type");

            // Two projects may not share a normalized name, nor, by the next index, a normalized
            // path. A second insert with either value fails with a constraint error.
            migrationBuilder.CreateIndex(
                name: "IX_Projects_NormalizedName",
                table: "Projects",
                column: "NormalizedName",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_Projects_NormalizedPath",
                table: "Projects",
                column: "NormalizedPath",
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_SessionMessages_Provider",
                table: "SessionMessages",
                column: "Provider");

            // No index on SessionId alone is created for the foreign key, because this index and
            // the SessionId_Type index both begin with it. This one also returns a session's
            // messages in time order.
            migrationBuilder.CreateIndex(
                name: "IX_SessionMessages_SessionId_Timestamp",
                table: "SessionMessages",
                columns: new[] { "SessionId", "Timestamp" });

            // Lets the messages of one Type in a session be found without reading the session's
            // other messages.
            migrationBuilder.CreateIndex(
                name: "IX_SessionMessages_SessionId_Type",
                table: "SessionMessages",
                columns: new[] { "SessionId", "Type" });

            // CessionId is an optional string indexed without uniqueness, so several sessions may
            // carry the same value.
            migrationBuilder.CreateIndex(
                name: "IX_Sessions_CessionId",
                table: "Sessions",
                column: "CessionId");

            // Code is indexed but not unique, so the schema allows two sessions with the same
            // code.
            migrationBuilder.CreateIndex(
                name: "IX_Sessions_Code",
                table: "Sessions",
                column: "Code");

            // Neither activity timestamp is required, and both are indexed so sessions can be
            // ordered or filtered by recency.
            migrationBuilder.CreateIndex(
                name: "IX_Sessions_LastActiveAt",
                table: "Sessions",
                column: "LastActiveAt");

            migrationBuilder.CreateIndex(
                name: "IX_Sessions_LastMessageAt",
                table: "Sessions",
                column: "LastMessageAt");

            // A plain ProjectId index sits beside the proposal-name index, which also begins with
            // ProjectId. The filtered one leaves out sessions whose ProposalName is null, so it
            // cannot stand in for lookups of all a project's sessions.
            migrationBuilder.CreateIndex(
                name: "IX_Sessions_ProjectId",
                table: "Sessions",
                column: "ProjectId");

            // Proposal names are unique within a project, and the filter lets any number of
            // sessions in a project have none. As created here, the index compares with the
            // default BINARY collation, so 'Alpha' and 'alpha' may coexist.
            // SessionProposalNameUniqueIndex rebuilds it under this same name with NOCASE, after
            // which the second of them is rejected.
            migrationBuilder.CreateIndex(
                name: "IX_Sessions_ProjectId_ProposalName_NoCase",
                table: "Sessions",
                columns: new[] { "ProjectId", "ProposalName" },
                unique: true,
                filter: "\"ProposalName\" IS NOT NULL");

            // RecordDate has its own index; the composite below starts with SessionId instead.
            migrationBuilder.CreateIndex(
                name: "IX_SessionStateRecords_RecordDate",
                table: "SessionStateRecords",
                column: "RecordDate");

            migrationBuilder.CreateIndex(
                name: "IX_SessionStateRecords_SessionId",
                table: "SessionStateRecords",
                column: "SessionId");

            // Allows one state record per session, status and record date, so writing the same
            // three values twice fails. RecordDate is compared as its stored text, so two dates
            // that differ only in time of day are different keys.
            migrationBuilder.CreateIndex(
                name: "IX_SessionStateRecords_SessionId_Status_RecordDate",
                table: "SessionStateRecords",
                columns: new[] { "SessionId", "Status", "RecordDate" },
                unique: true);

            migrationBuilder.CreateIndex(
                name: "IX_UserSoulFavorites_SoulCatalogId",
                table: "UserSoulFavorites",
                column: "SoulCatalogId");

            // UserId also has a single-column index, though it is the leading column of the unique
            // pair below.
            migrationBuilder.CreateIndex(
                name: "IX_UserSoulFavorites_UserId",
                table: "UserSoulFavorites",
                column: "UserId");

            // A user can favorite each catalog soul once, and a repeated insert of the same user
            // and soul fails. As with Heroes.Name, the ids compare case-sensitively.
            migrationBuilder.CreateIndex(
                name: "IX_UserSoulFavorites_UserId_SoulCatalogId",
                table: "UserSoulFavorites",
                columns: new[] { "UserId", "SoulCatalogId" },
                unique: true);
        }
    }
}
