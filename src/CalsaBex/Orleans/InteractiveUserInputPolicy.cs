/*
 * Decides whether an execution may declare the ability to ask the user interactive questions. Only
 * certain CLI and SDK executors qualify, general-execution messages never do, and otherwise the
 * explicit control flag or a plain chat marker decides.
 */
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// 交互式用户输入策略。
/// 只有在明确开启的新对话输入控制场景下，才允许声明交互式用户输入能力。
/// </summary>
internal static class InteractiveUserInputPolicy
{
    internal static bool SupportsQuestions(AIProviderType executorType)
    {
        // Every other provider type returns false here and is rejected before any other check
        // runs.
        return executorType is
            AIProviderType.ClaudeCodeCli or
            AIProviderType.CodexCli or
            AIProviderType.GitHubCopilot or
            AIProviderType.CodebuddyCli or
            AIProviderType.OpenCodeCli;
    }

    internal static bool IsAllowed(
        AIProviderType executorType,
        SessionType sessionType,
        MessageAssociationType associationType,
        bool interactiveUserInputMarker,
        bool interactiveControlEnabled = false)
    {
        if (!SupportsQuestions(executorType))
        {
            return false;
        }

        // GEC 出题结果属于内部操作消息；即使带有交互控制 metadata，也不能再声明
        // CLI/SDK 工具级交互问题能力，否则会把出题执行杀掉并误判为 CLI_TOOL_HOST_UNAVAILABLE。
        if (associationType == MessageAssociationType.GeneralExecution)
        {
            return false;
        }

        // When enabled, the control flag overrides both the session type and the marker, but not
        // the executor or general-execution checks above.
        if (interactiveControlEnabled)
        {
            return true;
        }

        // For example, a Chat session with no association and the marker set is allowed, while the
        // same message in any other session type is not.
        return interactiveUserInputMarker &&
               sessionType == SessionType.Chat &&
               associationType == MessageAssociationType.None;
    }
}
