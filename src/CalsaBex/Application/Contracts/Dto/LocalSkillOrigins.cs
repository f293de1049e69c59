/*
 * Origin markers that tell user-made local skills from built-in ones.
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class LocalSkillOrigins
{
    public const string User = "user";
    public const string BuiltIn = "built-in";
}
