namespace CalsaBex.Application.Services;

/// <summary>
/// 提示词保存过程中检测到冲突时抛出的领域异常。
/// 上层页面和 API 控制器可以统一捕获它，而不必依赖文件系统异常细节。
/// </summary>
public sealed class ProjectPromptConflictException : Exception
{
    /// <summary>
    /// Only the message is taken; ErrorCode stays fixed for every instance.
    /// </summary>
    public ProjectPromptConflictException(string message) : base(message)
    {
    }

    /// <summary>
    /// 稳定的机器可读错误码。
    /// 控制器和前端据此识别"文件保存冲突"这类可预期业务失败，而不是把它当成
    /// 泛化的 InvalidOperationException 来匹配中文文案。
    /// </summary>
    public string ErrorCode => "PCode.ProjectPrompt.Conflict";
}
