using System;
using Orleans;

namespace CalsaBex.Orleans.State;

/// <summary>
/// Workspace Archive 持久化状态
/// - TR: Workspace Archive kalıcılık durumu
/// - EN: Workspace Archive persistence state
/// - JA: Workspace Archive 永続化状態
/// - ZH-CN: Workspace Archive 持久化状态
/// - ES: Estado de persistencia de Workspace Archive
/// </summary>
[GenerateSerializer]
public class WorkspaceArchiveState
{
    [Id(0)]
    public DateTime StartedAt { get; set; }
    /// <summary>
    /// New state starts in the "starting" phase; phase is free text, so values must match wherever
    /// they are compared.
    /// </summary>
    [Id(1)]
    public string Phase { get; set; } = "starting";
    [Id(2)]
    public string? GeneratedCommitMessage { get; set; }
    [Id(3)]
    public bool IsCompleted { get; set; }
    /// <summary>
    /// Null when no error has been recorded.
    /// </summary>
    [Id(4)]
    public string? ErrorMessage { get; set; }
}
