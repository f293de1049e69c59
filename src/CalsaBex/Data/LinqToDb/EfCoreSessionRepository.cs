/*
 * Stores and reads sessions in a relational table through LinqToDB, converting between the domain
 * Session and the flat SessionRow. Every operation runs inside the base class's
 * WithRuntimeContextAsync. Single-row lookups and updates filter by id in SQL and report success
 * from the affected row count. The list queries instead load the whole table and filter in memory,
 * because stored project ids are text and are matched by parsing each one as a Guid. Inserts go
 * through ToRow, which marks times as UTC, writes Guids as upper-case text and serializes extra
 * properties to JSON.
 */
using System.Text.Json;
using LinqToDB;
using LinqToDB.Async;
using CalsaBex.Data.EntityFrameworkCore;
using CalsaBex.Data.Relational;
using CalsaBex.DomainServices;
using CalsaBex.Models;
using Volo.Abp.Data;
using Volo.Abp.EntityFrameworkCore;

namespace CalsaBex.Data.LinqToDb;

public class EfCoreSessionRepository
    : LinqToDbRuntimeRepositoryBase<Session, SessionId>, ISessionRepository
{
    /// <summary>
    /// Web defaults write camelCase property names; this is used only when serializing extra
    /// properties.
    /// </summary>
    private static readonly JsonSerializerOptions JsonSerializerOptions =
        new(JsonSerializerDefaults.Web);

    public EfCoreSessionRepository(
        IDbContextProvider<CalsaBexDbContext> dbContextProvider,
        LinqToDbRelationalRuntimeContextFactory runtimeContextFactory)
        : base(dbContextProvider, runtimeContextFactory)
    {
    }

    public Task<Session> InsertDirectAsync(
        Session session,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(session);

        return WithRuntimeContextAsync(
            async context =>
            {
                // A single timestamp is used for both fields, so a new row gets equal creation and
                // modification times.
                var now = DateTime.UtcNow;
                // A caller-supplied CreationTime is kept; only the default value is replaced.
                if (session.CreationTime == default)
                {
                    session.CreationTime = now;
                }

                session.LastModificationTime = now;

                // The row is built after the timestamps are set, so the stored values match the
                // session object that is returned.
                await context.Connection.InsertAsync(
                    ToRow(session),
                    token: cancellationToken);

                return session;
            },
            cancellationToken);
    }

    public Task<List<Session>> GetSessionsByTypeAsync(SessionType type)
    {
        // Type is stored as the enum member's name, so the filter compares against
        // type.ToString().
        return QuerySessionsAsync(session => session.Type == type.ToString());
    }

    public Task<List<Session>> GetSessionsByProjectIdOrderedByCodeAsync(ProjectId projectId)
    {
        // The order comes from SortSessionsStable: non-completed sessions by Code descending, then
        // completed ones by LastActiveAt.
        return QuerySessionsAsync(session => MatchesProjectId(session.ProjectId, projectId));
    }

    public Task<List<Session>> GetListAsync()
    {
        return QuerySessionsAsync(_ => true);
    }

    public Task<ProposalNameCorrectionSessionSnapshot?> GetProposalNameCorrectionSnapshotAsync(
        SessionId sessionId,
        CancellationToken cancellationToken = default)
    {
        // Guid.Parse and Enum.Parse run on each projected row, so a malformed stored ProjectId or
        // Type throws instead of being skipped. The result is null when no row has the id.
        return WithRuntimeContextAsync(
            async context => await context.Table<SessionRow>()
                .Where(session => session.Id == sessionId.Value)
                .Select(session => new ProposalNameCorrectionSessionSnapshot
                {
                    SessionId = SessionId.From(session.Id),
                    ProjectId = ProjectId.New(Guid.Parse(session.ProjectId)), // 适配器内部解析 SQLite TEXT
                    Type = Enum.Parse<SessionType>(session.Type),
                    ProposalName = session.ProposalName
                })
                .FirstOrDefaultAsync(cancellationToken),
            cancellationToken);
    }

    public Task<List<Session>> GetSessionsByProjectIdsAsync(IEnumerable<ProjectId> projectIds)
    {
        // Ids are reduced to a set of Guids so that each stored row costs one set lookup.
        var projectIdSet = projectIds
            .Select(projectId => projectId.Value)
            .Distinct()
            .ToHashSet();

        // Empty input returns an empty list without opening a runtime context.
        if (projectIdSet.Count == 0)
        {
            return Task.FromResult(new List<Session>());
        }

        return QuerySessionsAsync(session => MatchesAnyProjectId(session.ProjectId, projectIdSet));
    }

    public Task<SessionCode?> GetMaxCodeByProjectIdAsync(ProjectId projectId)
    {
        return WithRuntimeContextAsync(async context =>
        {
            // All rows are loaded so that project ids can be matched by parsing, as in
            // MatchesProjectId.
            var rows = await context.Table<SessionRow>().ToListAsync();
            // DefaultIfEmpty on int? gives a single null when nothing matches, so Max returns null
            // instead of throwing. For example, codes 3 and 7 give 7, and no matching rows give
            // null.
            var code = rows
                .Where(session => MatchesProjectId(session.ProjectId, projectId))
                .Select(session => (int?)session.Code)
                .DefaultIfEmpty()
                .Max();

            return code is null ? (SessionCode?)null : SessionCode.From(code.Value);
        });
    }

    public Task<List<Session>> GetSessionsByDateRangeAsync(DateTime startDate, DateTime endDate)
    {
        // ToUniversalTime treats an Unspecified kind as local time before converting.
        var startUtc = startDate.ToUniversalTime();
        // The end bound covers the whole end day. An end at midnight UTC becomes 23:59:59.9999999
        // of that same day.
        var endUtc = endDate.ToUniversalTime().AddDays(1).AddTicks(-1);

        // sortResults is false, so results keep the order the rows were read in.
        return QuerySessionsAsync(
            session => session.CreationTime >= startUtc && session.CreationTime <= endUtc,
            sortResults: false);
    }

    public Task<bool> UpdateDescriptionAsync(
        SessionId sessionId,
        string? description,
        CancellationToken cancellationToken = default)
    {
        return WithRuntimeContextAsync(
            async context =>
            {
                // The update is filtered by id in SQL. A missing id affects no rows and yields
                // false.
                var affectedRows = await context.Table<SessionRow>()
                    .Where(session => session.Id == sessionId.Value)
                    .Set(session => session.Description, description)
                    .UpdateAsync(cancellationToken);

                return affectedRows > 0;
            },
            cancellationToken);
    }

    public Task<bool> UpdateTitleAndMetadataIfUnchangedAsync(
        SessionId sessionId,
        string? expectedTitle,
        string? expectedMetadata,
        string title,
        string? metadata,
        CancellationToken cancellationToken = default)
    {
        // expectedTitle is typed nullable, but null is rejected.
        ArgumentNullException.ThrowIfNull(expectedTitle);
        ArgumentNullException.ThrowIfNull(title);

        return WithRuntimeContextAsync(
            async context =>
            {
                // This is an optimistic check: the update matches only while the stored title
                // still equals the expected one.
                IQueryable<SessionRow> query = context.Table<SessionRow>()
                    .Where(session => session.Id == sessionId.Value && session.Title == expectedTitle);

                // A null expected value is matched with an explicit null check rather than an
                // equality comparison against a parameter.
                query = expectedMetadata is null
                    ? query.Where(session => session.Metadata == null)
                    : query.Where(session => session.Metadata == expectedMetadata);

                // Both columns are set in one statement, so they change together or not at all.
                // False means the row is missing or has changed since it was read.
                var affectedRows = await query
                    .Set(session => session.Title, title)
                    .Set(session => session.Metadata, metadata)
                    .UpdateAsync(cancellationToken);

                return affectedRows > 0;
            },
            cancellationToken);
    }

    public Task<bool> UpdateMetadataIfUnchangedAsync(
        SessionId sessionId,
        string? expectedMetadata,
        string? metadata,
        CancellationToken cancellationToken = default)
    {
        // The new metadata must be non-null. A null expectedMetadata means the stored value must
        // currently be unset.
        ArgumentNullException.ThrowIfNull(metadata);

        return WithRuntimeContextAsync(
            async context =>
            {
                IQueryable<SessionRow> query = context.Table<SessionRow>()
                    .Where(session => session.Id == sessionId.Value);

                // This is the same null handling as in UpdateTitleAndMetadataIfUnchangedAsync.
                query = expectedMetadata is null
                    ? query.Where(session => session.Metadata == null)
                    : query.Where(session => session.Metadata == expectedMetadata);

                var affectedRows = await query
                    .Set(session => session.Metadata, metadata)
                    .UpdateAsync(cancellationToken);

                return affectedRows > 0;
            },
            cancellationToken);
    }

    public Task<bool> UpdateTitleAsync(
        SessionId sessionId,
        string title,
        CancellationToken cancellationToken = default)
    {
        return WithRuntimeContextAsync(
            async context =>
            {
                var affectedRows = await context.Table<SessionRow>()
                    .Where(session => session.Id == sessionId.Value)
                    .Set(session => session.Title, title)
                    .UpdateAsync(cancellationToken);

                return affectedRows > 0;
            },
            cancellationToken);
    }

    public Task<bool> UpdateProposalNameAsync(
        SessionId sessionId,
        string? proposalName,
        CancellationToken cancellationToken = default)
    {
        return WithRuntimeContextAsync(
            async context =>
            {
                var affectedRows = await context.Table<SessionRow>()
                    .Where(session => session.Id == sessionId.Value)
                    .Set(session => session.ProposalName, proposalName)
                    .UpdateAsync(cancellationToken);

                return affectedRows > 0;
            },
            cancellationToken);
    }

    public Task<IReadOnlyList<string>> GetProposalNamesByProjectAsync(
        ProjectId projectId,
        CancellationToken cancellationToken = default)
    {
        // Here the project id is compared as text in SQL. Only rows whose ProjectId is in the
        // upper-case "D" form that ToRow writes will match.
        var projectIdText = SerializeGuidText(projectId.Value);
        return WithRuntimeContextAsync<IReadOnlyList<string>>(
            async context => await context.Table<SessionRow>()
                .Where(session => session.ProjectId == projectIdText)
                .Where(session => session.ProposalName != null)
                .Select(session => session.ProposalName!)
                .ToListAsync(cancellationToken),
            cancellationToken);
    }

    public Task<bool> IsProposalNameInUseAsync(
        ProjectId projectId,
        string proposalName,
        SessionId? currentSessionId = null,
        CancellationToken cancellationToken = default)
    {
        var projectIdText = SerializeGuidText(projectId.Value);
        // The trimmed input and the stored name are both lower-cased for comparison. Stored names
        // are not trimmed, so one with surrounding spaces will not match.
        var normalizedProposalName = proposalName.Trim();
        return WithRuntimeContextAsync(
            async context =>
            {
                IQueryable<SessionRow> query = context.Table<SessionRow>()
                    .Where(session => session.ProjectId == projectIdText)
                    .Where(session => session.ProposalName != null)
                    .Where(session => session.ProposalName.ToLower() == normalizedProposalName.ToLower());

                // Excluding the caller's own session means keeping its current name is not
                // reported as a conflict.
                if (currentSessionId.HasValue)
                {
                    query = query.Where(session => session.Id != currentSessionId.Value.Value);
                }

                return await query.AnyAsync(cancellationToken);
            },
            cancellationToken);
    }

    private Task<List<Session>> QuerySessionsAsync(
        Func<SessionRow, bool> predicate,
        bool sortResults = true)
    {
        return WithRuntimeContextAsync(async context =>
        {
            // The predicate is a Func rather than an expression, so it cannot be translated to
            // SQL. Every row is loaded and mapped, and the cost grows with table size, not result
            // size.
            var rows = await context.Table<SessionRow>().ToListAsync();
            var result = rows
                .Where(predicate)
                .Select(LinqToDbRelationalEntityMapper.ToEntity)
                .ToList();

            return sortResults ? SortSessionsStable(result) : result;
        });
    }

    /// <summary>
    /// 内存稳定排序：
    /// 1. 非 Completed 的会话在前，按 Code 降序。
    /// 2. Completed 的会话在后，按 LastActiveAt 降序。
    /// </summary>
    private static List<Session> SortSessionsStable(List<Session> sessions)
    {
        // Sessions that are not Completed come first, ordered by Code
        // descending. Finished sessions follow, ordered by LastActiveAt descending, with a missing
        // LastActiveAt sorted as oldest. LINQ ordering is stable, so ties keep the order the rows
        // were read in.
        var byCompletion = sessions.OrderBy(x => x.Status == SessionStatus.Completed).ToList();
        // For example, open sessions with codes 2, 9 and 5 come out as 9, 5, 2.
        var notCompleted = byCompletion.Where(x => !(x.Status == SessionStatus.Completed)).OrderByDescending(x => x.Code.Value).ToList();
        var completed = byCompletion.Where(x => x.Status == SessionStatus.Completed).OrderByDescending(x => x.LastActiveAt.HasValue ? x.LastActiveAt.Value : DateTime.MinValue).ToList();
        return notCompleted.Concat(completed).ToList();
    }

    /// <summary>
    /// 将领域实体映射为 SQLite 数据行，包括值对象拆解与扩展属性序列化。
    /// </summary>
    private static SessionRow ToRow(Session session)
    {
        // Value objects are flattened to primitives. Status is stored as its int value while Type
        // is stored as its name, and CessionId is null when the session has none.
        return new SessionRow
        {
            Id = session.Id.Value,
            Title = session.Title,
            Description = session.Description,
            Type = session.Type.ToString(),
            Status = (int)session.Status,
            ProjectId = SerializeGuidText(session.ProjectId.Value),
            Code = session.Code.Value,
            LastActiveAt = NormalizeUtc(session.LastActiveAt),
            LastMessageAt = NormalizeUtc(session.LastMessageAt),
            IsActive = session.IsActive,
            CessionId = session.CessionId?.Value,
            ChatSettings = session.ChatSettings,
            ProposalName = session.ProposalName,
            ChiefComplaint = session.ChiefComplaint,
            EnableIndependentWorkspace = session.EnableIndependentWorkspace,
            BaseBranch = session.BaseBranch,
            WorkingDirectory = session.WorkingDirectory,
            Metadata = session.Metadata,
            ExtraProperties = SerializeExtraProperties(session.ExtraProperties), // 空字典序列化为 "{}"
            ConcurrencyStamp = session.ConcurrencyStamp,
            CreationTime = NormalizeUtc(session.CreationTime),
            CreatorId = session.CreatorId,
            LastModificationTime = NormalizeUtc(session.LastModificationTime),
            LastModifierId = session.LastModifierId
        };
    }

    private static string SerializeExtraProperties(ExtraPropertyDictionary extraProperties)
    {
        if (extraProperties.Count == 0)
        {
            return "{}";
        }

        // Only non-empty dictionaries go through the serializer, using the shared web options.
        return JsonSerializer.Serialize(extraProperties, JsonSerializerOptions);
    }

    private static string SerializeGuidText(Guid value)
    {
        // "D" is the hyphenated 36-character form. Upper-casing it keeps the text comparisons in
        // GetProposalNamesByProjectAsync and IsProposalNameInUseAsync consistent with the rows
        // written here.
        return value.ToString("D").ToUpperInvariant();
    }

    private static DateTime NormalizeUtc(DateTime value)
    {
        // Local and Unspecified values are relabelled as UTC without shifting the clock time, so a
        // local time is stored as if it were already UTC.
        return value.Kind == DateTimeKind.Utc
            ? value
            : DateTime.SpecifyKind(value, DateTimeKind.Utc);
    }

    private static DateTime? NormalizeUtc(DateTime? value)
    {
        // Null passes through unchanged; any other value gets the same relabelling.
        return value.HasValue ? NormalizeUtc(value.Value) : (DateTime?)null;
    }

    /// <summary>
    /// SQLite TEXT(UUID) 字符值匹配，使用 Guid.TryParse 解析。
    /// </summary>
    private static bool MatchesProjectId(string storedProjectId, ProjectId projectId)
    {
        // Parsing makes the match independent of letter case in the stored text. Text that does
        // not parse counts as no match rather than an error.
        return Guid.TryParse(storedProjectId, out var guid) && guid == projectId.Value;
    }

    private static bool MatchesAnyProjectId(string storedProjectId, IReadOnlySet<Guid> projectIds)
    {
        // Unparseable text is skipped here too, and each parsed id costs one set lookup.
        return Guid.TryParse(storedProjectId, out var guid) && projectIds.Contains(guid);
    }
}
