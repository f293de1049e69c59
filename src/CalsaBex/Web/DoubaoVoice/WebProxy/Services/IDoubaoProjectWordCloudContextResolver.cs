using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Web.DoubaoVoice.WebProxy.Services;

/// <summary>
/// 按项目 ID 解析仓库词云内容，供火山录音请求经由 Web 代理补齐热词协议。
/// </summary>
public interface IDoubaoProjectWordCloudContextResolver
{
    /// <summary>
    /// 解析指定项目的词云文本。
    /// 项目不存在或词云内容为空时返回空字符串，调用方需降级为手动热词配置。
    /// </summary>
    Task<string> ResolveContextTextAsync(string projectId, CancellationToken cancellationToken = default);
}
