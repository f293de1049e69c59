using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// 会话信息DTO
/// </summary>
public record SessionDto(SessionId SessionId, ProjectId ProjectId, string? WorkingDirectory);
