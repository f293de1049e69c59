/*
 * Converts an AIRequest into the text prompt and content blocks sent over ACP. Both public methods
 * first pass the system message through
 * ChatImageExecutionContextCodec.TryExtractFromSystemMessage, which returns the system text to use
 * and a list of image metadata entries. BuildPromptString then writes labelled sections in a fixed
 * order: System, Command, each history message, and User. ToContentBlocks puts that text first,
 * then adds one base64 image block for each metadata entry whose file exists on disk.
 */
using CalsaBex.ClaudeHelper.AcpImp;
using ImageContentBlock = CalsaBex.ClaudeHelper.AcpImp.ImageContentBlock;
using TextContentBlock = CalsaBex.ClaudeHelper.AcpImp.TextContentBlock;
using CalsaBex.ClaudeHelper.AI.Models;
using System.Text;
using System.IO;

namespace CalsaBex.ClaudeHelper.AI.Mappers;

/// <summary>
/// 第三代模型到 ACP SDK 请求的映射器
/// 该类将框架无关的 AIRequest 转换为 ACP SDK 的 prompt 字符串和 ContentBlock 数组
/// </summary>
public class AIRequestToAcpMapper : IAIRequestToAcpMapper
{
    /// <summary>
    /// 将 AIRequest 转换为 ACP SDK 的 Prompt 字符串格式
    /// </summary>
    /// <param name="request">第三代模型 AIRequest</param>
    /// <returns>ACP SDK 兼容的 prompt 字符串</returns>
    public string ToPromptString(AIRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // The prompt uses the system text returned by the codec, not request.SystemMessage as it
        // was passed in.
        ChatImageExecutionContextCodec.TryExtractFromSystemMessage(request.SystemMessage, out var systemMessage, out var imageMetadata);

        return BuildPromptString(request, systemMessage);
    }

    /// <summary>
    /// 将 AIRequest 转换为 ACP SDK 的 ContentBlock 数组（支持多态内容）
    /// </summary>
    /// <param name="request">第三代模型 AIRequest</param>
    /// <returns>ACP SDK 兼容的 ContentBlock 数组</returns>
    public ContentBlock[] ToContentBlocks(AIRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        ChatImageExecutionContextCodec.TryExtractFromSystemMessage(request.SystemMessage, out var systemMessage, out var imageMetadata);

        var contentBlocks = new List<ContentBlock>();

        // The text block is added only when the assembled prompt has visible characters, so it is
        // the first block whenever it exists.
        var promptText = BuildPromptString(request, systemMessage);
        if (!string.IsNullOrWhiteSpace(promptText))
        {
            contentBlocks.Add(new TextContentBlock
            {
                Text = promptText
            });
        }

        // Image blocks keep the order of the metadata. An entry whose StoragePath does not exist
        // is skipped without error. Each existing file is read whole into memory before it is
        // base64 encoded.
        foreach (var item in imageMetadata)
        {
            if (!File.Exists(item.StoragePath))
            {
                continue;
            }

            contentBlocks.Add(new ImageContentBlock
            {
                Data = Convert.ToBase64String(File.ReadAllBytes(item.StoragePath)),
                MimeType = item.ContentType,
                Uri = item.CalreroImageUrl
            });
        }

        // The result is never empty. A request with no text and no readable images yields one
        // TextContentBlock with empty text.
        if (contentBlocks.Count == 0)
        {
            contentBlocks.Add(new TextContentBlock
            {
                Text = string.Empty
            });
        }

        return contentBlocks.ToArray();
    }

    /// <summary>
    /// 构建 prompt 字符串
    /// </summary>
    /// <param name="request">AIRequest</param>
    /// <param name="systemMessage">已规范化的系统消息</param>
    /// <returns>组装后的 prompt 字符串</returns>
    private static string BuildPromptString(AIRequest request, string? systemMessage)
    {
        // Example: system "S", command "C", one message with content "hi" and prompt "q" give
        // "System: S", a blank line, "Command: C", a blank line, "<Role>: hi", then "User: q".
        var parts = new StringBuilder();

        // 添加系统消息
        if (!string.IsNullOrEmpty(systemMessage))
        {
            parts.AppendLine($"System: {systemMessage}");
            parts.AppendLine();
        }

        // 添加命令提示词
        if (!string.IsNullOrEmpty(request.CommandPrompt))
        {
            parts.AppendLine($"Command: {request.CommandPrompt}");
            parts.AppendLine();
        }

        // 添加对话历史
        if (request.Messages != null && request.Messages.Count > 0)
        {
            foreach (var message in request.Messages)
            {
                AppendMessage(parts, message);
            }
        }

        // 添加用户当前提示
        if (!string.IsNullOrEmpty(request.Prompt))
        {
            parts.AppendLine($"User: {request.Prompt}");
        }

        // Trim drops the trailing newline and the blank line left after the last section. A
        // request with no parts gives "".
        return parts.ToString().Trim();
    }

    /// <summary>
    /// Content takes precedence over ToolName. When both are empty, the line holds only
    /// "&lt;Role&gt;: " so the message still takes up a line.
    /// </summary>
    private static void AppendMessage(StringBuilder sb, AIMessage message)
    {
        sb.Append($"{message.Role}: ");

        if (!string.IsNullOrEmpty(message.Content))
        {
            sb.AppendLine(message.Content);
            return;
        }

        if (!string.IsNullOrEmpty(message.ToolName))
        {
            sb.AppendLine($"[Tool: {message.ToolName}]");
            return;
        }

        sb.AppendLine();
    }
}
