/*
 * Carries an optional probe interval, in seconds, for the game driver's debug settings.
 */
namespace CalsaBex.Application.Contracts.Dto;

[GenerateSerializer]
public class UpdateQuavazoGameDriverDebugSettingsRequestDto
{
    [Id(0)] public int? ProbeIntervalSeconds { get; set; }
}
