using System;
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.Orleans.State;

/// <summary>
/// Master UI 설정의 영속 상태를 표현하는 Orleans StateObject
/// - TR: Master UI 설정의 영속 상태를 표현하는 Orleans StateObject
/// - EN: Orleans StateObject representing persistent state of master UI settings
/// - JA: Master UI 設定の永続状態を表す Orleans StateObject
/// - ZH-CN: 表示 Master UI 设置持久状态的 Orleans StateObject
/// - ES: Orleans StateObject que representa el estado persistente de la configuración de UI master
/// </summary>
[GenerateSerializer]
public class UiMasterSceneSettingsState
{
    /// <summary>
    /// Each [Id] number is the member's serialized field identity; keep numbers stable and never
    /// reuse one, or stored state will deserialize into the wrong member.
    /// </summary>
    [Id(0)]
    public string SceneKey { get; set; } = string.Empty;
    [Id(1)]
    public string? CaptainHeroId { get; set; }
    [Id(2)]
    public List<string> SupportHeroIds { get; set; } = new();
    /// <summary>
    /// New state starts at version 1, not 0.
    /// </summary>
    [Id(3)]
    public int Version { get; set; } = 1;
}
