#pragma warning disable CS8618
#nullable disable
using System.Threading;
using System.Threading.Tasks;

namespace CalsaBex.Application.Services;

/// <summary>
/// 抽象出 magpie 本地状态文件（~/.magpie/state.db / ~/.magpie/agents.toml）的读取。
/// 既解耦工具调用（.NET 本进程）与外部 CLI（magpie ls）的关系，也便于单元测试 mock。
/// </summary>
public interface IMagpieLocalState
{
    /// <summary>运行 <c>magpie ls --json</c>，返回原始 stdout 字符串（含 scope 等）。</summary>
    Task<string> RunMagpieLsAsync(
        CancellationToken cancellationToken = default);

    /// <summary>读取 ~/.magpie 下指定相对路径的文件。文件不存在或 IO 异常时返回 null。</summary>
    string? ReadHomeFile(string relativePath);
}
