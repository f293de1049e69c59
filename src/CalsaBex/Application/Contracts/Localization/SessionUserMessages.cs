/*
 * Builds message fragments for session and proposal flows, in Chinese when the locale starts with
 * "zh" in any letter case and in English otherwise. Each message method makes that choice through
 * IsChinese, mostly by way of Pick, so locale detection lives in one place. Callers' values are
 * inserted as given, with no escaping or validation.
 */
namespace CalsaBex.Application.Contracts.Localization;

/// <summary>
/// Bilingual (English / 简体中文) user-facing message fragments.
/// </summary>
public static class SessionUserMessages
{
    /// <summary>
    /// A null locale gives false, because the null-conditional yields null and only true compares
    /// equal. "zh-CN" and "ZH" match, "en-US" does not, and any other tag starting with zh also
    /// matches.
    /// </summary>
    public static bool IsChinese(string? locale)
        => locale?.StartsWith("zh", StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// Both arguments are built before the call, so each interpolated variant is formatted even
    /// though only one is returned.
    /// </summary>
    private static string Pick(string? locale, string chinese, string english)
        => IsChinese(locale) ? chinese : english;

    public static string ProposalValidationFailedTitle(string? locale) =>
        Pick(locale, "提案文件验证失败。", "Proposal file validation failed.");

    public static string ProposalNameLine(string? locale, string proposalName) =>
        Pick(locale, $"提案名称: {proposalName}", $"Proposal name: {proposalName}");

    public static string MissingFilesLine(string? locale, string files) =>
        Pick(locale, $"缺失文件: {files}", $"Missing files: {files}");

    public static string SuggestedFolderNameLine(string? locale, string folderName) =>
        Pick(locale, $"建议的文件夹名称: {folderName}", $"Suggested folder name: {folderName}");

    public static string RenameFolderLine(string? locale, string proposalName) =>
        Pick(locale, $"请将文件夹重命名为: {proposalName}", $"Rename the folder to: {proposalName}");

    public static string ErrorDetailsLine(string? locale, string details) =>
        Pick(locale, $"错误详情: {details}", $"Error details: {details}");

    public static string ProposalValidationSolutionsHeader(string? locale) =>
        Pick(locale, "请尝试以下解决方案：", "Try these solutions:");

    /// <summary>
    /// A new array is returned on each call, and the numbering is part of each line's text, so
    /// callers show the lines as they are.
    /// </summary>
    public static IReadOnlyList<string> ProposalValidationSolutionLines(string? locale)
    {
        // Null and every non-Chinese locale fall through to the English lines here.
        if (!IsChinese(locale))
        {
            return new[]
            {
                "1. Click \"Regenerate\" to regenerate the proposal with the same title and description",
                "2. Check that the proposal folder exists under openspec/changes",
                "3. Confirm that proposal.md was created correctly"
            };
        }

        return new[]
        {
            "1. 点击\"重新生成\"按钮，使用相同的标题和描述重新生成提案",
            "2. 检查 openspec/changes 目录下是否存在提案文件夹",
            "3. 确认 proposal.md 文件已正确创建"
        };
    }

    /// <summary>
    /// Counts are inserted verbatim, so currentCount 5 and maxLimit 5 give "(5/5)"; nothing here
    /// checks that the limit was actually reached.
    /// </summary>
    public static string ConcurrencyLimitReached(string? locale, int currentCount, int maxLimit) =>
        Pick(
            locale,
            $"已达到并发限制 ({currentCount}/{maxLimit})。请等待现有会话完成后再创建新会话。",
            $"The concurrent session limit has been reached ({currentCount}/{maxLimit}). Wait for an existing session to finish before creating a new one.");

    public static string RetiredExecutorNoLongerSupported(string? locale, string providerName) =>
        Pick(
            locale,
            $"{providerName} 已不再受支持，无法运行此会话。请新建会话继续。",
            $"{providerName} is no longer supported, so this session cannot run. Start a new session to continue.");

    public static string ProposalOptimizing(string? locale) =>
        Pick(locale, "正在优化提案...", "Optimizing the proposal...");

    /// <summary>
    /// diagnosticLines follows a bold Markdown heading and a blank line, so it is shown as
    /// Markdown.
    /// </summary>
    public static string ProposalOptimizationFailedValidation(string? locale, string diagnosticLines) =>
        Pick(
            locale,
            $"**提案优化未通过校验**\n\n{diagnosticLines}",
            $"**The proposal optimization did not pass validation**\n\n{diagnosticLines}");

    /// <summary>
    /// This is the Markdown body for display; SessionInitializationFailedError gives the short
    /// plain label.
    /// </summary>
    public static string SessionInitializationFailedMessage(string? locale) =>
        Pick(
            locale,
            "**会话初始化失败**\n\n优化过程中遇到错误，请稍后重试或联系支持。",
            "**Session initialization failed**\n\nAn error occurred during optimization. Try again later or contact support.");

    public static string SessionInitializationFailedError(string? locale) =>
        Pick(locale, "会话初始化失败", "Session initialization failed");

    /// <summary>
    /// titleMode is inserted verbatim, so it is not translated here, and proposalName is wrapped in
    /// backticks so it renders as inline code.
    /// </summary>
    public static string ProposalOptimizationCompleted(
        string? locale,
        string titleMode,
        string title,
        string proposalName,
        string description) =>
        Pick(
            locale,
            $"**提案优化完成**\n\n- 标题状态：{titleMode}\n- 当前标题：{title}\n- 提案名称：`{proposalName}`\n- 优化后描述：\n\n{description}",
            $"**Proposal optimization completed**\n\n- Title status: {titleMode}\n- Current title: {title}\n- Proposal name: `{proposalName}`\n- Optimized description:\n\n{description}");
}
