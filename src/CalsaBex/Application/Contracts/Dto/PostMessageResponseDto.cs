/*
 * Reply to posting a message, with a scheduled message id and the UTC time it is due.
 */
using System;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class PostMessageResponseDto
{
    [Id(0)] public string Message { get; set; } = string.Empty;
    [Id(1)] public Guid ScheduledMessageId { get; set; }
    [Id(2)] public DateTime DueAtUtc { get; set; }
}
