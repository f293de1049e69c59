/*
 * Reports a workspace deletion with a message and the worktree path.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class WorkspaceDeletionResponseDto
{
    [Id(0)] public string Message { get; set; } = string.Empty;
    [Id(1)] public string WorktreePath { get; set; } = string.Empty;
}
