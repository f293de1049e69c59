/*
 * Two string sets for a project prompt index: its state is none, ok, or invalid, while statuses
 * are indexed, stale, or unindexed.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class ProjectPromptIndexStates
{
    public const string None = "none";
    public const string Ok = "ok";
    public const string Invalid = "invalid";
}

public static class ProjectPromptIndexStatuses
{
    public const string Indexed = "indexed";
    public const string Stale = "stale";
    public const string Unindexed = "unindexed";
}
