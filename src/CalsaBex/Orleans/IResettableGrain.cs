using System.Threading.Tasks;
using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// 支持运行时效果重置的 Grain 的标记接口。
///
/// 重置只清除当前激活中的 Grain 状态。
/// 及时激活的 Grain 可能在之后从持久化层重新加载旧状态，
/// 因此该契约不提供清除数据库数据的保证。
///
/// 向前兼容：未实现此接口的 Grain 不参与管理员重置流程，行为不变。
/// </summary>
[Alias("CalsaBex.Orleans.IResettableGrain")]
public interface IResettableGrain : IGrain
{
    /// <summary>
    /// 清除当前 Grain 激活中的状态。
    ///
    /// 调用此方法后，若依赖项不重新初始化或注销，Grain 可能在下次激活时
    /// 从持久化层加载旧状态（例如 SessionGrain 从 DB 重建）。
    /// 因此返回成功不代表持久化数据已删除。
    /// </summary>
    [Alias("ResetStateAsync")]
    Task ResetStateAsync();
}
