/*
 * Declares the remote contract of a string-keyed, resettable grain that owns hero scenario
 * configuration: per-scenario rosters, the special emergency team, UI master scene settings, the
 * system default hero and saved scenario favorites. Reads return DTOs, and most saves return the
 * stored DTO so the caller sees the state after the write. Roster, team and scene saves accept a
 * nullable expectedVersion, whereas favorite rename, update and delete require one.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Orleans;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Orleans.State;

namespace CalsaBex.Orleans;

/// <summary>
/// Action-aggregate grain for explicit scenario-configuration selections.
/// Its serial activation is the single-writer boundary for live hero/roster state.
/// </summary>
[Alias("CalsaBex.Orleans.IHeroScenarioConfigurationGrain")]
public interface IHeroScenarioConfigurationGrain : IGrainWithStringKey, IResettableGrain
{
    /// <summary>
    /// Takes catalog definitions from the caller and returns a list of roster DTOs.
    /// </summary>
    [Alias("EnsureCatalogAsync")]
    Task<List<HeroScenarioRosterDto>> EnsureCatalogAsync(List<HeroScenarioCatalogItemDto> definitions);

    [Alias("GetScenarioAsync")]
    Task<HeroScenarioRosterDto> GetScenarioAsync(string scriptKey);

    /// <summary>
    /// The definition is sent together with the members, so the grain receives the scenario's
    /// catalog entry on every save.
    /// </summary>
    [Alias("SaveScenarioRosterAsync")]
    Task<HeroScenarioRosterDto> SaveScenarioRosterAsync(
        HeroScenarioCatalogItemDto definition,
        List<HeroScenarioMemberDto> members,
        int? expectedVersion);

    [Alias("GetSpecialEmergencyTeamAsync")]
    Task<HeroSpecialEmergencyTeamDto> GetSpecialEmergencyTeamAsync();

    /// <summary>
    /// The caller passes the available heroes alongside the chosen ids, the same pattern
    /// SetSystemDefaultHeroAsync follows.
    /// </summary>
    [Alias("SaveSpecialEmergencyTeamAsync")]
    Task<HeroSpecialEmergencyTeamDto> SaveSpecialEmergencyTeamAsync(
        List<string> heroIds,
        List<HeroScenarioMemberDto> availableHeroes,
        int? expectedVersion);

    [Alias("GetUiMasterSceneSettingsAsync")]
    Task<UiMasterSceneSettingsDto> GetUiMasterSceneSettingsAsync();

    /// <summary>
    /// Saves the UI master scene settings.
    /// </summary>
    [Alias("SaveUiMasterSceneSettingsAsync")]
    Task<UiMasterSceneSettingsDto> SaveUiMasterSceneSettingsAsync(
        string? sceneKey,
        string? captainHeroId,
        List<string>? supportHeroIds,
        int? expectedVersion);

    /// <summary>
    /// The result is nullable because there may be no default hero set.
    /// </summary>
    [Alias("GetSystemDefaultHeroAsync")]
    Task<HeroScenarioMemberDto?> GetSystemDefaultHeroAsync();

    [Alias("SetSystemDefaultHeroAsync")]
    Task SetSystemDefaultHeroAsync(string heroId, List<HeroScenarioMemberDto> availableHeroes);

    /// <summary>
    /// Both hero-summary methods return an int rather than a DTO.
    /// </summary>
    [Alias("RefreshHeroSummaryAsync")]
    Task<int> RefreshHeroSummaryAsync(HeroScenarioMemberDto hero);

    [Alias("RemoveHeroAsync")]
    Task<int> RemoveHeroAsync(string heroId);

    [Alias("ListHeroScenarioFavoritesAsync")]
    Task<List<HeroScenarioFavoriteSummaryDto>> ListHeroScenarioFavoritesAsync();

    [Alias("GetHeroScenarioFavoriteAsync")]
    Task<HeroScenarioFavoriteDto> GetHeroScenarioFavoriteAsync(string id);

    [Alias("CreateHeroScenarioFavoriteAsync")]
    Task<HeroScenarioFavoriteDto> CreateHeroScenarioFavoriteAsync(
        string name,
        HeroScenarioFavoriteCommandDto command);

    [Alias("RenameHeroScenarioFavoriteAsync")]
    Task<HeroScenarioFavoriteDto> RenameHeroScenarioFavoriteAsync(
        string id,
        string name,
        int expectedVersion);

    [Alias("UpdateHeroScenarioFavoriteAsync")]
    Task<HeroScenarioFavoriteDto> UpdateHeroScenarioFavoriteAsync(
        string id,
        int expectedVersion,
        HeroScenarioFavoriteCommandDto command);

    [Alias("DeleteHeroScenarioFavoriteAsync")]
    Task DeleteHeroScenarioFavoriteAsync(string id, int expectedVersion);

    /// <summary>
    /// Applying a favorite takes a single request object and returns a dedicated result type,
    /// unlike the other favorite methods, which return the favorite DTO.
    /// </summary>
    [Alias("ApplyHeroScenarioFavoriteAsync")]
    Task<HeroScenarioFavoriteApplyResult> ApplyHeroScenarioFavoriteAsync(
        HeroScenarioFavoriteApplyRequest request);

    [Alias("EnsureActivatedAsync")]
    Task EnsureActivatedAsync();
}
