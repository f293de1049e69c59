/*
 * Reports whether text has content: null and empty give false, whitespace counts as text.
 */
namespace CalsaBex.ClaudeHelper.AI;

internal static class ResponseTextFidelity
{
    public static bool HasText(string? text) => !string.IsNullOrEmpty(text);
}
