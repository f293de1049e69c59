using System.Collections.Generic;
using Orleans;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// CalreroTask 关联项目引用传输对象。
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.CalreroTaskProjectReference")]
public record CalreroTaskProjectReference
{
    /// <summary>
    /// 项目ID。
    /// </summary>
    [Id(0)]
    public required ProjectId ProjectId { get; init; }

    /// <summary>
    /// 项目名称。
    /// </summary>
    [Id(1)]
    public required string ProjectName { get; init; }

    /// <summary>
    /// 项目路径。
    /// </summary>
    [Id(2)]
    public required string ProjectPath { get; init; }
}

/// <summary>
/// CalreroTask 上下文解析结果传输对象。
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.CalreroTaskContextResult")]
public record CalreroTaskContextResult
{
    /// <summary>
    /// 主项目 ID。
    /// </summary>
    [Id(0)]
    public required ProjectId ProjectId { get; init; }

    /// <summary>
    /// 主项目名称。
    /// </summary>
    [Id(1)]
    public required string ProjectName { get; init; }

    /// <summary>
    /// 主项目路径。
    /// </summary>
    [Id(2)]
    public required string ProjectPath { get; init; }

    /// <summary>
    /// 工作目录路径（用于 Claude Code 执行）。
    /// </summary>
    [Id(3)]
    public required string WorkingDirectory { get; init; }

    /// <summary>
    /// 扫描的项目列表。
    /// </summary>
    [Id(4)]
    public List<CalreroTaskProjectReference> ProjectsToScan { get; init; } = new();

    /// <summary>
    /// 执行目标类型（"project" 或 "vault"）。
    /// </summary>
    [Id(5)]
    public string? TargetType { get; init; }

    /// <summary>
    /// 解析后的仓库路径。
    /// </summary>
    [Id(6)]
    public string? ResolvedRepositoryPath { get; init; }

    /// <summary>
    /// 执行目标 ID。
    /// </summary>
    [Id(7)]
    public string? VaultId { get; init; }

    /// <summary>
    /// 执行目标名称。
    /// </summary>
    [Id(8)]
    public string? VaultName { get; init; }

    /// <summary>
    /// 执行目标类型（"project" 或 "vault"）。
    /// </summary>
    [Id(9)]
    public string? VaultType { get; init; }

    /// <summary>
    /// 默认输出目标 ID。
    /// </summary>
    [Id(10)]
    public string? OutputVaultId { get; init; }

    /// <summary>
    /// 默认输出目标名称。
    /// </summary>
    [Id(11)]
    public string? OutputVaultName { get; init; }

    /// <summary>
    /// 默认输出目标类型（"project" 或 "vault"）。
    /// </summary>
    [Id(12)]
    public string? OutputVaultType { get; init; }

    /// <summary>
    /// 默认输出目标路径。
    /// </summary>
    [Id(13)]
    public string? OutputVaultPath { get; init; }

}
