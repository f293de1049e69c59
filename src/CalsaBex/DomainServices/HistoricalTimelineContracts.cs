using System;
using System.Collections.Generic;
using System.Text.Json;
using Orleans;

namespace CalsaBex.DomainServices;

/// <summary>
/// 历史时光事件实体类型。
/// </summary>
public static class HistoricalTimelineEntityTypes
{
    /// <summary>
    /// 项目实体。
    /// </summary>
    public const string Project = "project";

    /// <summary>
    /// 会话实体。
    /// </summary>
    public const string Session = "session";

    /// <summary>
    /// 提案实体。
    /// </summary>
    public const string Proposal = "proposal";

    /// <summary>
    /// 智能体实体。
    /// </summary>
    public const string Agent = "agent";

    /// <summary>
    /// 判断是否已支持的实体类型。
    /// </summary>
    public static bool IsSupported(string? value)
    {
        // The comparison is ordinal and case-sensitive, so "Project" or " project" is rejected.
        // Null returns false rather than throwing.
        return value == Project || value == Session || value == Proposal || value == Agent;
    }
}

/// <summary>
/// 历史时光事件读模型。
/// </summary>
[GenerateSerializer]
[Alias("PCode.DomainServices.HistoricalTimelineEvent")]
public sealed class HistoricalTimelineEvent
{
    /// <summary>
    /// 事件 ID。
    /// </summary>
    [Id(0)]
    public required string EventId { get; init; }

    /// <summary>
    /// 稳定幂等键。
    /// </summary>
    [Id(1)]
    public required string DedupeKey { get; init; }

    /// <summary>
    /// 事实发生时间。
    /// </summary>
    [Id(2)]
    public DateTime OccurredAtUtc { get; init; }

    /// <summary>
    /// 记录创建时间。
    /// </summary>
    [Id(3)]
    public DateTime CreatedAtUtc { get; init; }

    /// <summary>
    /// 主体实体类型。
    /// </summary>
    [Id(4)]
    public required string EntityType { get; init; }

    /// <summary>
    /// 主体实体 ID。
    /// </summary>
    [Id(5)]
    public required string EntityId { get; init; }

    /// <summary>
    /// 项目范围 ID。
    /// </summary>
    [Id(6)]
    public string? ScopeProjectId { get; init; }

    /// <summary>
    /// 会话范围 ID。
    /// </summary>
    [Id(7)]
    public string? ScopeSessionId { get; init; }

    /// <summary>
    /// 事件码。
    /// </summary>
    [Id(8)]
    public required string Code { get; init; }

    /// <summary>
    /// 事件元数据 JSON。
    /// </summary>
    [Id(9)]
    public string MetadataJson { get; init; } = "{}";

    /// <summary>
    /// 事件来源。
    /// </summary>
    [Id(10)]
    public string? Source { get; init; }

    /// <summary>
    /// 触发人 ID。
    /// </summary>
    [Id(11)]
    public string? ActorId { get; init; }

    /// <summary>
    /// 关联 ID。
    /// </summary>
    [Id(12)]
    public string? CorrelationId { get; init; }
}

/// <summary>
/// 历史时光事件写模型。
/// </summary>
[GenerateSerializer]
[Alias("PCode.DomainServices.HistoricalTimelineEventWriteModel")]
public sealed class HistoricalTimelineEventWriteModel
{
    /// <summary>
    /// 事件 ID。
    /// </summary>
    [Id(0)]
    public required string EventId { get; init; }

    /// <summary>
    /// 稳定幂等键。
    /// </summary>
    [Id(1)]
    public required string DedupeKey { get; init; }

    /// <summary>
    /// 事实发生时间。
    /// </summary>
    [Id(2)]
    public DateTime OccurredAtUtc { get; init; }

    /// <summary>
    /// 主体实体类型。
    /// </summary>
    [Id(3)]
    public required string EntityType { get; init; }

    /// <summary>
    /// 主体实体 ID。
    /// </summary>
    [Id(4)]
    public required string EntityId { get; init; }

    /// <summary>
    /// 项目范围 ID。
    /// </summary>
    [Id(5)]
    public string? ScopeProjectId { get; init; }

    /// <summary>
    /// 会话范围 ID。
    /// </summary>
    [Id(6)]
    public string? ScopeSessionId { get; init; }

    /// <summary>
    /// 事件码。
    /// </summary>
    [Id(7)]
    public required string Code { get; init; }

    /// <summary>
    /// 事件元数据 JSON。
    /// </summary>
    [Id(8)]
    public string MetadataJson { get; init; } = "{}";

    /// <summary>
    /// 事件来源。
    /// </summary>
    [Id(9)]
    public string? Source { get; init; }

    /// <summary>
    /// 触发人 ID。
    /// </summary>
    [Id(10)]
    public string? ActorId { get; init; }

    /// <summary>
    /// 关联 ID。
    /// </summary>
    [Id(11)]
    public string? CorrelationId { get; init; }

    /// <summary>
    /// 记录创建时间。
    /// </summary>
    [Id(12)]
    public DateTime CreatedAtUtc { get; init; }
}

/// <summary>
/// 历史时光查询模型。
/// </summary>
[GenerateSerializer]
[Alias("PCode.DomainServices.HistoricalTimelineQuery")]
public sealed class HistoricalTimelineQuery
{
    /// <summary>
    /// 主体实体类型。
    /// </summary>
    [Id(0)]
    public string? EntityType { get; init; }

    /// <summary>
    /// 主体实体 ID。
    /// </summary>
    [Id(1)]
    public string? EntityId { get; init; }

    /// <summary>
    /// 项目范围 ID。
    /// </summary>
    [Id(2)]
    public string? ProjectId { get; init; }

    /// <summary>
    /// 会话范围 ID。
    /// </summary>
    [Id(3)]
    public string? SessionId { get; init; }

    /// <summary>
    /// 时间范围起始（UTC）。
    /// </summary>
    [Id(4)]
    public DateTime? RangeStartUtc { get; init; }

    /// <summary>
    /// 时间范围结束（UTC）。
    /// </summary>
    [Id(5)]
    public DateTime? RangeEndUtc { get; init; }

    /// <summary>
    /// 游标（基于 occurredAtUtc:eventId）。
    /// </summary>
    [Id(6)]
    public string? Cursor { get; init; }

    /// <summary>
    /// 页大小。
    /// </summary>
    [Id(7)]
    public int PageSize { get; init; } = 50;
}

/// <summary>
/// 历史时光查询结果。
/// </summary>
[GenerateSerializer]
[Alias("PCode.DomainServices.HistoricalTimelineQueryResult")]
public sealed class HistoricalTimelineQueryResult
{
    /// <summary>
    /// 查询结果项。
    /// </summary>
    [Id(0)]
    public IReadOnlyList<HistoricalTimelineEvent> Items { get; init; } = Array.Empty<HistoricalTimelineEvent>();

    /// <summary>
    /// 下一页游标。
    /// </summary>
    [Id(1)]
    public string? NextCursor { get; init; }

    /// <summary>
    /// 是否还有更多数据。
    /// </summary>
    [Id(2)]
    public bool HasMore { get; init; }
}

/// <summary>
/// 历史时光批量记录结果。
/// </summary>
[GenerateSerializer]
[Alias("PCode.DomainServices.HistoricalTimelineBatchRecordResult")]
public sealed class HistoricalTimelineBatchRecordResult
{
    /// <summary>
    /// 请求处理条数。
    /// </summary>
    [Id(0)]
    public int RequestedCount { get; init; }

    /// <summary>
    /// 实际新增条数。
    /// </summary>
    [Id(1)]
    public int InsertedCount { get; init; }

    /// <summary>
    /// 幂等重复条数。
    /// </summary>
    [Id(2)]
    public int DuplicateCount { get; init; }

    /// <summary>
    /// 实际新增的事件 ID。
    /// </summary>
    [Id(3)]
    public IReadOnlyList<string> InsertedEventIds { get; init; } = Array.Empty<string>();
}

/// <summary>
/// 历史时光 JSON 辅助工具。
/// </summary>
public static class HistoricalTimelineJson
{
    /// <summary>
    /// Web defaults give camelCase property names on write and case-insensitive matching on read. A
    /// single shared static instance keeps the serializer's metadata cache warm across calls.
    /// Changing these options changes the shape of every metadata string written from here on.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = false
    };

    /// <summary>
    /// 序列化对象为 JSON 对象。
    /// </summary>
    public static string Serialize(object? value)
    {
        // Null maps to "{}", which matches the MetadataJson default. Non-null values are
        // serialized as they are, so a plain string becomes a JSON string, not an object. With the
        // Web defaults, new { FileCount = 3 } becomes {"fileCount":3}.
        return value == null ? "{}" : JsonSerializer.Serialize(value, SerializerOptions);
    }

    /// <summary>
    /// 将历史字符串值安全解析为 JSON 对象节点。
    /// </summary>
    public static JsonElement ParseOrEmptyObject(string? json)
    {
        // Null, empty and whitespace-only values are treated as "no metadata", not as malformed
        // input.
        if (string.IsNullOrWhiteSpace(json))
        {
            // Serializing an empty dictionary yields an empty object element, the same shape that
            // the "{}" default of MetadataJson parses to.
            return JsonSerializer.SerializeToElement(new Dictionary<string, object?>(), SerializerOptions);
        }

        // Only JsonException is caught, which is what JsonDocument.Parse throws for malformed
        // text. Default document options also reject comments and trailing commas, so such text
        // takes the "raw" path.
        try
        {
            // Any well-formed JSON is returned exactly as parsed, including arrays, strings and
            // numbers. An object node is only guaranteed on the empty and malformed paths, so
            // "[1,2]" comes back as an array.
            using var document = JsonDocument.Parse(json);
            // Clone is required because disposing the document at the end of the using scope
            // returns its buffers, and an uncloned RootElement would then be unusable by the
            // caller. The clone owns its own copy and outlives the document.
            return document.RootElement.Clone();
        }
        catch (JsonException)
        {
            // Stored text that is not valid JSON is kept rather than dropped or rethrown. It is
            // wrapped as {"raw": original}, and the dictionary key is written as-is, so the name
            // stays "raw". For example, stored text "abc" is returned as {"raw":"abc"}.
            return JsonSerializer.SerializeToElement(new Dictionary<string, object?>
            {
                ["raw"] = json
            }, SerializerOptions);
        }
    }
}

/// <summary>
/// 历史时光今日活跃概览。
/// </summary>
[GenerateSerializer]
[Alias("PCode.DomainServices.HistoricalTimelineDailyActivitySummary")]
public sealed class HistoricalTimelineDailyActivitySummary
{
    /// <summary>
    /// 当日新建会话数。
    /// </summary>
    [Id(0)]
    public int SessionCreatedCount { get; init; }

    /// <summary>
    /// 当日提案子会话创建数。
    /// </summary>
    [Id(1)]
    public int ProposalCount { get; init; }

    /// <summary>
    /// 当日提案生成数。
    /// </summary>
    [Id(2)]
    public int ProposalGeneratedCount { get; init; }

    /// <summary>
    /// 当日提案执行数。
    /// </summary>
    [Id(3)]
    public int ProposalExecutedCount { get; init; }

    /// <summary>
    /// 当日提案归档数。
    /// </summary>
    [Id(4)]
    public int ProposalArchivedCount { get; init; }

    /// <summary>
    /// 当日供需完成数。
    /// </summary>
    [Id(5)]
    public int AssistanceCompletedCount { get; init; }

    /// <summary>
    /// 当日供需失败数。
    /// </summary>
    [Id(6)]
    public int AssistanceFailedCount { get; init; }

    /// <summary>
    /// 当日高频会话摘要。
    /// </summary>
    [Id(7)]
    public IReadOnlyList<HistoricalTimelineHighlightSession> HighlightSessions { get; init; } = Array.Empty<HistoricalTimelineHighlightSession>();

    /// <summary>
    /// 当日主会话创建数。
    /// </summary>
    [Id(8)]
    public int ChatSessionCreatedCount { get; init; }

    /// <summary>
    /// 当日提案子会话创建数（与子会话创建统一口径）。
    /// </summary>
    [Id(9)]
    public int ProposalSessionCreatedCount { get; init; }

    /// <summary>
    /// 今日有日志项目数。
    /// </summary>
    [Id(10)]
    public int ActiveProjectCount { get; init; }

    /// <summary>
    /// 今日有日志但今日无主会话项目数。
    /// </summary>
    [Id(11)]
    public int NewProjectCount { get; init; }

    /// <summary>
    /// 今日按项目聚合摘要。
    /// </summary>
    [Id(12)]
    public IReadOnlyList<HistoricalTimelineProjectActivity> ProjectActivities { get; init; } = Array.Empty<HistoricalTimelineProjectActivity>();
}

/// <summary>
/// 历史时光会话摘要项。
/// </summary>
[GenerateSerializer]
[Alias("PCode.DomainServices.HistoricalTimelineHighlightSession")]
public sealed class HistoricalTimelineHighlightSession
{
    /// <summary>
    /// 会话 ID。
    /// </summary>
    [Id(0)]
    public required string SessionId { get; init; }

    /// <summary>
    /// 会话标题。
    /// </summary>
    [Id(1)]
    public string? Title { get; init; }

    /// <summary>
    /// 会话短编号。
    /// </summary>
    [Id(2)]
    public string? SessionCode { get; init; }

    /// <summary>
    /// 会话类型。
    /// </summary>
    [Id(3)]
    public string? SessionType { get; init; }

    /// <summary>
    /// 提案名称。
    /// </summary>
    [Id(4)]
    public string? ProposalName { get; init; }

    /// <summary>
    /// 当日相关事件总数。
    /// </summary>
    [Id(5)]
    public int ActivityCount { get; init; }

    /// <summary>
    /// 当日供需完成数。
    /// </summary>
    [Id(6)]
    public int CompletedAssistanceCount { get; init; }

    /// <summary>
    /// 当日提案执行数。
    /// </summary>
    [Id(7)]
    public int ProposalExecutedCount { get; init; }

    /// <summary>
    /// 当日最后活动时间（UTC）。
    /// </summary>
    [Id(8)]
    public DateTime LastActivityAtUtc { get; init; }
}
