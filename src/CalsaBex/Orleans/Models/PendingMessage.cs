using CalsaBex.Models;
using System;
using System.Collections.Generic;
using System.Text.Json;
using Microsoft.Extensions.Options;
using Orleans;

namespace CalsaBex.Orleans.Models;

/// <summary>
/// 待处理的消息，包含消息内容和处理模式
/// 支持消息队列化功能
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.PendingMessage")]
public record struct PendingMessage
{
    /// <summary>
    /// 消息内容
    /// </summary>
    [Id(0)]
    public string Message { get; init; }

    /// <summary>
    /// 消息处理模式
    /// </summary>
    [Id(1)]
    public MessageMode Mode { get; init; }

    /// <summary>
    /// 原始消息关联类型。用于区分普通 ordinary 消息与后续
    /// Delegated Architecture 中的提案或任务提案消息。
    /// </summary>
    [Id(2)]
    public MessageAssociationType AssociationType { get; private init; }

    /// <summary>
    /// 排队时间
    /// </summary>
    [Id(3)]
    public DateTime QueuedAt { get; init; }

    /// <summary>
    /// 当前用户消息关联的 operation options 快照。
    /// Actor 在 OnTurnEnd 执行完整 Git setup 时需要它，
    /// 以便兼容旧链路对 ProposalExecution 的嵌套拆分。
    /// </summary>
    [Id(5)]
    public ProposalOperationOptionsSnapshot? OperationOptionsSnapshot { get; init; }

    /// <summary>
    /// 入队时采集的请求级 OpenTelemetry baggage，用于在消息离开队列后恢复 tenant 字段。
    /// </summary>
    [Id(6)]
    public Dictionary<string, string>? Metadata { get; init; }

    /// <summary>
    /// Unique execution ID associated with this pending message.
    /// Preserves IExecutionMessageId formatting (N-string GUID) across the queue.
    /// </summary>
    [Id(7)]
    public string? ExecutionMessageId { get; init; }

    /// <summary>
    /// Indicates this pending message is an interactive user input (e.g., tool approval response)
    /// that should be dispatched to the already-started turn, not as a new execution.
    /// </summary>
    [Id(8)]
    public bool InteractiveUserInput { get; init; }

    /// <summary>
    /// Structured continuation state for Hero SendContinuation messages.
    /// When non-null, the target Hero will perform bind + activate instead of
    /// treating the Message as a new ordinary turn.
    /// </summary>
    [Id(9)]
    public HeroContinuation? Continuation { get; init; }

    /// <summary>
    /// Creates a readonly message
    /// </summary>
    /// <param name="message">Message content</param>
    /// <returns>Readonly message</returns>
    public static PendingMessage Readonly(string message)
    {
        // Every factory stamps the UTC queue time and a fresh N-format GUID (32 hex digits, no
        // hyphens) as the execution id.
        return new PendingMessage
        {
            Message = message,
            Mode = MessageMode.Readonly,
            AssociationType = MessageAssociationType.None,
            QueuedAt = DateTime.UtcNow,
            ExecutionMessageId = Guid.NewGuid().ToString("N")
        };
    }

    /// <summary>
    /// Creates an edit message
    /// </summary>
    /// <param name="message">Message content</param>
    /// <returns>Edit message</returns>
    public static PendingMessage Edit(string message)
    {
        // Ordinary association with no snapshot or metadata, so the retry policy reads zero
        // attempts and no scheduled time.
        return new PendingMessage
        {
            Message = message,
            Mode = MessageMode.Edit,
            AssociationType = MessageAssociationType.None,
            QueuedAt = DateTime.UtcNow,
            ExecutionMessageId = Guid.NewGuid().ToString("N")
        };
    }

    /// <summary>
    /// Creates an edit message with an explicit operation options snapshot.
    /// </summary>
    public static PendingMessage EditWithAssociation(
        string message,
        MessageAssociationType associationType,
        ProposalOperationOptionsSnapshot? operationOptionsSnapshot = null,
        Dictionary<string, string>? metadata = null)
    {
        // AssociationType has a private init, so code outside this type cannot change it with a
        // `with` expression. A non-ordinary association can only be set through these factories.
        // The metadata dictionary is stored as passed, not copied.
        return new PendingMessage
        {
            Message = message,
            Mode = MessageMode.Edit,
            AssociationType = associationType,
            QueuedAt = DateTime.UtcNow,
            OperationOptionsSnapshot = operationOptionsSnapshot,
            Metadata = metadata,
            ExecutionMessageId = Guid.NewGuid().ToString("N")
        };
    }

    /// <summary>
    /// Creates a readonly message with an explicit operation options snapshot.
    /// </summary>
    public static PendingMessage ReadonlyWithAssociation(
        string message,
        MessageAssociationType associationType,
        ProposalOperationOptionsSnapshot? operationOptionsSnapshot = null,
        Dictionary<string, string>? metadata = null)
    {
        // Readonly counterpart of EditWithAssociation, with the same rules for association,
        // snapshot and metadata.
        return new PendingMessage
        {
            Message = message,
            Mode = MessageMode.Readonly,
            AssociationType = associationType,
            QueuedAt = DateTime.UtcNow,
            OperationOptionsSnapshot = operationOptionsSnapshot,
            Metadata = metadata,
            ExecutionMessageId = Guid.NewGuid().ToString("N")
        };
    }
}
