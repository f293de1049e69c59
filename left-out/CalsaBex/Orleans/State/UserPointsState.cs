using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans.State;

/// <summary>
/// Represents the persisted Orleans state for a user's points and rule version.
/// - TR: Kullanıcının puanlarını ve kural sürümünü temsil eden kalıcı Orleans durumunu tutar.
/// - EN: Represents the persisted Orleans state for a user's points and rule version.
/// - JA: ユーザーのポイントと規則バージョンを表す永続化された Orleans 状態を保持します。
/// - ZH-CN: 表示用户积分与规则版本的持久化 Orleans 状态。
/// </summary>
[GenerateSerializer]
public sealed class UserPointsState
{
    [Id(0)]
    public string UserId { get; set; } = string.Empty;
    [Id(1)]
    public long Balance { get; set; }
    [Id(2)]
    public string? RulesVersion { get; set; }
    /// <summary>
    /// Null until the first recorded update.
    /// </summary>
    [Id(3)]
    public DateTime? UpdatedAtUtc { get; set; }
    /// <summary>
    /// Source keys compare case-insensitively, so "ABC" and "abc" count as one key and are
    /// processed only once.
    /// </summary>
    [Id(4)]
    public HashSet<string> ProcessedSourceKeys { get; set; } = new(StringComparer.OrdinalIgnoreCase);
}
