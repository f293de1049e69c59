/*
 * Availability of a user skill base, plus scan issue codes, of which folder-unreadable is the only
 * one.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class UserSkillBaseStatuses
{
    public const string Available = "available";
    public const string Unavailable = "unavailable";
}

public static class UserSkillBaseScanIssueCodes
{
    public const string FolderUnreadable = "folder-unreadable";
}
