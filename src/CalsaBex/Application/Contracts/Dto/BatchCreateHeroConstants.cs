/*
 * Count bounds of 1 and 10 for batch hero creation, 12 avatars per series, and the avatar id
 * prefix.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class BatchCreateHeroConstants
{
    public const int MinCount = 1;
    public const int MaxCount = 10;
    public const int AvatarsPerSeries = 12;
    public const string AvatarIdPrefix = "hero-avatar:";
}
