/*
 * One page of a session's messages, with the page number and size and the total message and page
 * counts.
 */
using System.Collections.Generic;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class MessageListResponseDto
{
    [Id(0)] public SessionId SessionId { get; set; }
    [Id(1)] public int Page { get; set; }
    [Id(2)] public int PageSize { get; set; }
    [Id(3)] public int TotalCount { get; set; }
    [Id(4)] public int TotalPages { get; set; }
    [Id(5)] public List<MessageResponseDto> Messages { get; set; } = [];
}
