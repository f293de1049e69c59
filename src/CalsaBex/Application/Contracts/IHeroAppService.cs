using CalsaBex.Application.Contracts.Dto;
using Volo.Abp.Application.Services;

namespace CalsaBex.Application.Contracts;

/// <summary>
/// Application service for Hero management
/// </summary>
public interface IHeroAppService : IApplicationService
{
    /// <summary>
    /// Get all heroes
    /// </summary>
    /// <returns>List of hero DTOs sorted by CreatedAt ASC</returns>
    Task<List<HeroDto>> GetListAsync();

    /// <summary>
    /// Get a single hero by ID
    /// </summary>
    /// <param name="id">Hero ID</param>
    /// <returns>Hero DTO</returns>
    Task<HeroDto> GetAsync(Guid id);

    /// <summary>
    /// Get profile-derived Hero system settings
    /// </summary>
    /// <returns>Hero system settings</returns>
    Task<HeroSystemSettingsDto> GetHeroSystemSettingsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Create a new hero and synchronously start it from deterministic catalog defaults
    /// </summary>
    /// <param name="input">Create hero DTO</param>
    /// <returns>Created hero DTO</returns>
    Task<HeroDto> CreateAsync(CreateHeroDto input);

    /// <summary>
    /// Create multiple heroes with an authored batch title template.
    /// </summary>
    Task<List<HeroDto>> BatchCreateAsync(BatchCreateHeroDto input);

    /// <summary>
    /// Update hero
    /// </summary>
    /// <param name="id">Hero ID</param>
    /// <param name="input">Update hero DTO</param>
    /// <returns>Updated hero DTO</returns>
    Task<HeroDto> UpdateAsync(Guid id, UpdateHeroDto input);

    /// <summary>
    /// Applies the authored avatar rotation to selected all-role heroes.
    /// </summary>
    Task<List<HeroDto>> ApplyAvatarRotationAsync(ApplyHeroAvatarRotationDto input);

    /// <summary>
    /// Gets avatar-rotation assets and the selectable heroes that can be advanced.
    /// </summary>
    Task<HeroAvatarRotationSettingsDto> GetAvatarRotationSettingsAsync();

    /// <summary>
    /// Delete hero
    /// </summary>
    /// <param name="id">Hero ID</param>
    Task DeleteAsync(Guid id);

    /// <summary>
    /// Clone an existing hero.
    /// </summary>
    /// <param name="id">Source hero ID</param>
    /// <returns>Cloned hero DTO</returns>
    Task<HeroDto> CloneAsync(Guid id);

    /// <summary>
    /// The following scenario-favorite calls take an expected version for optimistic concurrency. A
    /// stale version should be expected to fail rather than overwrite.
    /// </summary>
    Task<List<HeroScenarioRosterDto>> GetScenariosAsync();

    Task<List<HeroScenarioSelectableHeroDto>> GetScenarioSelectableHeroesAsync();

    /// <summary>
    /// The roster is addressed by script key, not by Guid.
    /// </summary>
    Task<HeroScenarioRosterDto> SaveScenarioRosterAsync(string scriptKey, SaveHeroScenarioRosterDto input);

    Task<HeroSpecialEmergencyTeamDto> GetSpecialEmergencyTeamAsync();

    Task<List<HeroScenarioFavoriteSummaryDto>> ListHeroScenarioFavoritesAsync();

    Task<HeroScenarioFavoriteDto> GetHeroScenarioFavoriteAsync(string id);

    /// <summary>
    /// Creation has no version to check yet, so only the expected live state serves as the
    /// precondition.
    /// </summary>
    Task<HeroScenarioFavoriteDto> CreateHeroScenarioFavoriteAsync(
        string name,
        HeroScenarioFavoritePreconditionDto expectedLive);

    Task<HeroScenarioFavoriteDto> RenameHeroScenarioFavoriteAsync(
        string id,
        string name,
        int expectedVersion);

    Task<HeroScenarioFavoriteDto> UpdateHeroScenarioFavoriteAsync(
        string id,
        int expectedVersion,
        HeroScenarioFavoritePreconditionDto expectedLive);

    Task DeleteHeroScenarioFavoriteAsync(string id, int expectedVersion);

    /// <summary>
    /// Applying checks both the favorite's version and the expected live state before changing
    /// anything.
    /// </summary>
    Task<HeroScenarioFavoriteApplyResultDto> ApplyHeroScenarioFavoriteAsync(
        string id,
        int expectedVersion,
        HeroScenarioFavoritePreconditionDto expectedLive);

    Task<HeroSpecialEmergencyTeamDto> UpdateSpecialEmergencyTeamAsync(
        UpdateHeroSpecialEmergencyTeamDto input);

    /// <summary>
    /// Create a custom model after validating discovery and runtime metadata.
    /// </summary>
    Task<HeroSystemSettingsDto> CreateModelAsync(
        CreateHeroModelDto input,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Update a custom model application-owned catalog fields.
    /// </summary>
    Task<UpdateHeroModelResultDto> UpdateModelAsync(
        string modelId,
        UpdateHeroModelDto input,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Explicitly synchronize one discovered custom model catalog entry.
    /// </summary>
    Task<SyncHeroModelResultDto> SyncModelAsync(
        string modelId,
        SyncHeroModelDto input,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Delete an unused custom model catalog entry for an active agent CLI.
    /// </summary>
    Task<HeroSystemSettingsDto> DeleteModelAsync(
        string modelId,
        string agentCliId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets the installation-wide default hero profile ID.
    /// </summary>
    Task<string?> GetDefaultHeroAsync();

    /// <summary>
    /// Stores or clears the installation-wide default hero profile ID.
    /// </summary>
    Task SetDefaultHeroAsync(UpdateDefaultHeroDto input);

    Task UpdateAgentCliEnablementAsync(
        string agentCliId,
        UpdateHeroAgentCliEnablementDto input);

    /// <summary>
    /// The caller passes the file size explicitly alongside the stream, so size limits can be
    /// checked without reading the stream.
    /// </summary>
    Task<AgentCliIconDto> SetAgentCliIconAsync(
        string agentCliId,
        Stream stream,
        string fileName,
        string contentType,
        long fileSize,
        CancellationToken cancellationToken = default);

    Task ClearAgentCliIconAsync(
        string agentCliId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a lightweight real-time Hero dashboard snapshot for UI polling.
    /// </summary>
    Task<HeroRealtimeDashboardDto> GetRealtimeDashboardAsync(
        int limit = 5,
        CancellationToken cancellationToken = default);

    Task<QuavazoStatusDto> GetQuavazoStatusAsync(CancellationToken cancellationToken = default);

    Task<DailyAchievementSnapshotDto> GetDailyAchievementSnapshotAsync(CancellationToken cancellationToken = default);

    Task<GlobalAchievementSnapshotDto> GetGlobalAchievementSnapshotAsync(
        CancellationToken cancellationToken = default);

    Task<UserPointsSnapshotDto> GetUserPointsSnapshotAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns an ingestion result, which lets callers see whether the event was accepted.
    /// </summary>
    Task<AchievementEventIngestionResultDto> IngestAchievementEventAsync(
        AchievementEventRequestDto input,
        CancellationToken cancellationToken = default);
}
