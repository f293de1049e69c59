#pragma warning disable CS8618
#nullable disable
using CalsaBex.Application.Contracts.Dto;
using System.Text.Json;
using System.Threading.Channels;

namespace CalsaBex.Application.Services
{
    /// <summary>
    /// Owns the frontend config document and announces each committed save through the Saved event.
    /// </summary>
    public interface IFrontendConfigStore
    {
        Task<FrontendConfigStoreResult> GetAsync(CancellationToken cancellationToken = default);
        Task<FrontendConfigStoreResult> UpdateAsync(UpdateFrontendConfigRequestDto input, CancellationToken cancellationToken = default);
        /// <summary>
        /// The result may be null.
        /// </summary>
        Task<string?> GetEffectiveAiLanguageAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Raised after a complete config document has been committed.
        /// Callbacks must be short and non-blocking; listeners should enqueue follow-up work.
        /// </summary>
        event Action<Contracts.Dto.FrontendConfigSnapshotDto>? Saved;
    }
    /// <summary>
    /// Reads and writes only the Magpie service section of the frontend config.
    /// </summary>
    public interface IFrontendConfigMagpieStore
    {
        Task<CalsaBex.Orleans.MagpieServiceSettingsSnapshot> GetMagpieServiceAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// 仅把 Magpie service 设置字段更新到 config 并持久化。
        /// 不影响其他小节；accessToken 为空/缺失时保留现状。
        /// </summary>
        Task SaveMagpieServiceAsync(
            CalsaBex.Orleans.MagpieServiceSettingsSnapshot snapshot,
            CancellationToken cancellationToken = default);
    }
    /// <summary>
    /// Exposes only the runtime settings that token monitoring needs, drawn from the frontend
    /// config.
    /// </summary>
    public interface IFrontendConfigTokenMonitorStore
    {
        Task<TokenMonitorRuntimeSettings> GetRuntimeSettingsAsync(
            CancellationToken cancellationToken = default);
    }
}
