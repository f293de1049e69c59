/*
 * Declares a string-keyed Orleans grain contract for hero dungeon configuration: rosters read by
 * script key or built for a list of catalog definitions, a special emergency team, UI master scene
 * settings and a system default hero. Roster, team and scene saves take a nullable expectedVersion
 * and return the resulting DTO; hero refresh and removal return an int.
 */
using CalsaBex.Application.Contracts.Dto;
using Orleans;

namespace CalsaBex.Orleans
{
    [Alias("CalsaBex.Orleans.IHeroDungeonConfigurationGrain")]
    public interface IHeroDungeonConfigurationGrain : IGrainWithStringKey
    {
        /// <summary>
        /// Takes the whole definition list and returns the roster DTOs as one list in a single
        /// grain call.
        /// </summary>
        [Alias("EnsureCatalogAsync")]
        Task<List<HeroDungeonRosterDto>> EnsureCatalogAsync(List<HeroDungeonCatalogItemDto> definitions);

        [Alias("GetDungeonAsync")]
        Task<HeroDungeonRosterDto> GetDungeonAsync(string scriptKey);

        [Alias("SaveDungeonRosterAsync")]
        Task<HeroDungeonRosterDto> SaveDungeonRosterAsync(
            HeroDungeonCatalogItemDto definition,
            List<HeroDungeonMemberDto> members,
            int? expectedVersion);

        [Alias("GetSpecialEmergencyTeamAsync")]
        Task<HeroSpecialEmergencyTeamDto> GetSpecialEmergencyTeamAsync();

        [Alias("SaveSpecialEmergencyTeamAsync")]
        Task<HeroSpecialEmergencyTeamDto> SaveSpecialEmergencyTeamAsync(
            List<string> heroIds,
            List<HeroDungeonMemberDto> availableHeroes,
            int? expectedVersion);

        [Alias("GetUiMasterSceneSettingsAsync")]
        Task<UiMasterSceneSettingsDto> GetUiMasterSceneSettingsAsync();

        [Alias("SaveUiMasterSceneSettingsAsync")]
        Task<UiMasterSceneSettingsDto> SaveUiMasterSceneSettingsAsync(
            string sceneKey,
            string captainHeroId,
            List<string>? supportHeroIds,
            int? expectedVersion);

        [Alias("GetSystemDefaultHeroAsync")]
        Task<HeroDungeonMemberDto> GetSystemDefaultHeroAsync();

        /// <summary>
        /// Unlike the other setters this returns nothing and takes no expectedVersion; read the
        /// stored hero back with GetSystemDefaultHeroAsync.
        /// </summary>
        [Alias("SetSystemDefaultHeroAsync")]
        Task SetSystemDefaultHeroAsync(
            string heroId,
            List<HeroDungeonMemberDto> availableHeroes);

        [Alias("RefreshHeroSummaryAsync")]
        Task<int> RefreshHeroSummaryAsync(HeroDungeonMemberDto hero);

        [Alias("RemoveHeroAsync")]
        Task<int> RemoveHeroAsync(string heroId);
    }
}
