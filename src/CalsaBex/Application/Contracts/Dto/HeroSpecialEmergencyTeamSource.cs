/*
 * Holds one constant, the hyphenated source identifier "special-emergency-team".
 */
namespace CalsaBex.Application.Contracts.Dto;

public static class HeroSpecialEmergencyTeamSource
{
    public const string SpecialEmergencyTeam = "special-emergency-team";
}
