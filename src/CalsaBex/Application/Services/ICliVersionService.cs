/*
 * Reports installed CLI versions and availability per AI provider type, one at a time or in
 * batches. It also has a synchronous call to invalidate one provider's version.
 */
#pragma warning disable CS8618
#nullable disable
using CalsaBex.Models;

namespace CalsaBex.Application.Services;

public interface ICliVersionService
{
    /// <summary>
    /// 获取指定 Agent 类型的 CLI 版本。
    /// 如果指定类型的 CLI 未安装或查询失败，返回 null。
    /// </summary>
    Task<string?> GetCliVersionAsync(
        AIProviderType providerType,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Overload that takes a nullable, already resolved executable path; the shorter overload takes
    /// no path at all.
    /// </summary>
    Task<string?> GetCliVersionAsync(
        AIProviderType providerType,
        string? resolvedExecutablePath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// 批量查询多个 Agent 类型的 CLI 版本。
    /// 如果某个类型的 CLI 未安装或查询失败，对应的值为 null。
    /// </summary>
    Task<IReadOnlyDictionary<AIProviderType, string?>> GetCliVersionsAsync(
        IEnumerable<AIProviderType> providerTypes,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Batch availability maps each provider type to a bool, unlike the version map above, whose
    /// values are nullable strings.
    /// </summary>
    Task<IReadOnlyDictionary<AIProviderType, bool>> GetCliAvailabilitiesAsync(
        IEnumerable<AIProviderType> providerTypes,
        CancellationToken cancellationToken = default);

    Task<bool> IsCliAvailableAsync(
        AIProviderType providerType,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Synchronous and returns nothing; it invalidates the version held for one provider type.
    /// </summary>
    void InvalidateCliVersion(AIProviderType providerType);
}
