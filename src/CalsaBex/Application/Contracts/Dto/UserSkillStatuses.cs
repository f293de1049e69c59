/*
 * Validation state of a user skill: ready, invalid, or conflicting.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class UserSkillStatuses
{
    public const string Ready = "ready";
    public const string Invalid = "invalid";
    public const string Conflict = "conflict";
}
