/*
 * A summary of one session, carrying its id, title, creation time and status text, with empty
 * defaults.
 */
using System;
using CalsaBex.Models;

namespace CalsaBex.Application.Contracts.Dto;

public record UnarchivedSessionDto
{
    public SessionId Id { get; init; } = SessionId.Empty;
    public string Title { get; init; } = string.Empty;
    public DateTime CreatedAt { get; init; }
    public string Status { get; init; } = string.Empty;
}
