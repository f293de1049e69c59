using System.Threading.Tasks;
using Orleans;
using Orleans.Concurrency;

namespace CalsaBex.Orleans;

/// <summary>
/// DLC エンタイトルメント照合の状態 Grain。
/// </summary>
[Alias("PCode.Orleans.IDlcAccessStateGrain")]
public interface IDlcAccessStateGrain : IGrainWithStringKey
{
    /// <summary>
    /// 現在の状態を返す。
    /// </summary>
    [Alias("GetAccessStateAsync")]
    [AlwaysInterleave]
    Task<DlcAccessStateSnapshot> GetAccessStateAsync();

    /// <summary>
    /// 所有状態の照合を起動し完了を待って snapshot を返す。
    /// </summary>
    [Alias("RefreshAccessStateAsync")]
    Task<DlcAccessStateSnapshot> RefreshAccessStateAsync();
}
