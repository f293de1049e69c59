/*
 * Carries one session message for export: id, session, type, mode, timestamps, content blocks,
 * model and provider, optional structured metadata and an optional hero snapshot.
 */
using System;
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class SessionExportMessageDto
{
    [Id(0)] public Guid Id { get; set; }
    [Id(1)] public SessionId SessionId { get; set; }
    [Id(2)] public MessageType Type { get; set; }
    [Id(3)] public MessageMode Mode { get; set; }
    [Id(4)] public bool IsResultMessage { get; set; }
    [Id(5)] public DateTime Timestamp { get; set; }
    [Id(6)] public DateTime CreationTime { get; set; }
    [Id(7)] public List<MessageContentBlock> ContentBlocks { get; set; } = [];
    [Id(8)] public string? Model { get; set; }
    [Id(9)] public string Provider { get; set; } = string.Empty;
    /// <summary>
    /// Held as raw JSON text, so nothing in this type parses or checks it.
    /// </summary>
    [Id(10)] public string? StructuredMetadataJson { get; set; }
    [Id(11)] public MessageHeroSnapshotDto? HeroSnapshot { get; set; }
}
