using CalsaBex.ClaudeHelper.Messaging;

namespace CalsaBex.ClaudeHelper.Extensions;

public static class MessageResponseExtensions
{
    /// <summary>
    /// Extracts all FileIds from BashCodeExecutionToolResultContent in the message response.
    /// </summary>
    /// <param name="response">The message response to extract file IDs from.</param>
    /// <returns>A list of file IDs found in the response; empty if no file IDs found.</returns>
    public static List<string> GetFileIds(this MessageResponse response)
    {
        // A null receiver yields an empty list instead of throwing.
        if (response == null)
        {
            return new List<string>();
        }

        var fileIds = new List<string>();

        foreach (var content in response.Content)
        {
            // Only bash results whose inner content is a result payload are read, and other shapes
            // are skipped. Blank ids are dropped and duplicates are kept.
            if (content is BashCodeExecutionToolResultContent bashToolResult &&
                bashToolResult.Content is BashCodeExecutionResultContent bashExecResult)
            {
                fileIds.AddRange(bashExecResult.Content
                    .Where(o => !string.IsNullOrWhiteSpace(o.FileId))
                    .Select(o => o.FileId));
            }
        }

        return fileIds;
    }
}
