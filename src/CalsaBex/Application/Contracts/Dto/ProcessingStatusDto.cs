/*
 * Snapshot of one session's message processing: whether it is busy and since when, plus queued and
 * scheduled message counts and summaries.
 */
using System;
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class ProcessingStatusDto
{
    [Id(0)] public string SessionId { get; set; } = string.Empty;
    [Id(1)] public bool IsProcessing { get; set; }
    [Id(2)] public int QueuedMessageCount { get; set; }
    [Id(3)] public DateTime? ProcessingStartedAt { get; set; }
    /// <summary>
    /// Unlike ScheduledMessages this list is nullable, so a sender may set it to null although it
    /// starts empty.
    /// </summary>
    [Id(4)] public List<QueueMessageSummaryDto>? QueueMessages { get; set; } = [];
    [Id(5)] public int ScheduledMessageCount { get; set; }
    [Id(6)] public List<QueueMessageSummaryDto> ScheduledMessages { get; set; } = [];
}
