using Microsoft.Extensions.Options;
using CalsaBex.Application.DTOs;

namespace CalsaBex.Application.Services;

public interface IPromptsAppService
{
    /// <summary>
    /// 返回所有 Prompt 列表。
    /// </summary>
    Task<List<PromptDTO>> GetPromptsListAsync(string? tag = null);

    /// <summary>
    /// 重新生成一个或全部 Prompt 图片，并返回实际处理结果。
    /// </summary>
    Task<PromptImageRefreshResponseDto> RefreshPromptImagesAsync(
        PromptImageRefreshRequest? request = null);
}
