/*
 * Rewrites a model string of the form "magpie::<executor>::<id>" into the native id when the
 * executor matches, adding the selector prefix if the id lacks it. Any other or mismatched input
 * is returned unchanged.
 */
namespace CalsaBex.ClaudeHelper.AI.Configuration;

public static class MagpieModelSelector
{
    public const string Marker = "magpie::";
    private const string Separator = "::";

    public static string? ToNativeSelector(string? model, string executorId, string? selectorPrefix)
    {
        if (string.IsNullOrWhiteSpace(model) || !model.StartsWith(Marker, StringComparison.OrdinalIgnoreCase))
        {
            return model;
        }

        var remainder = model[Marker.Length..];
        var separatorIndex = remainder.IndexOf(Separator, StringComparison.Ordinal);
        // An index of 0 means the executor part is empty, so the model is left as given.
        if (separatorIndex <= 0)
        {
            return model;
        }

        var executor = remainder[..separatorIndex];
        var nativeId = remainder[(separatorIndex + Separator.Length)..].Trim();
        if (!string.Equals(executor, executorId, StringComparison.OrdinalIgnoreCase) || nativeId.Length == 0)
        {
            return model;
        }

        // For example, "magpie::codex::gpt-x" with executorId "codex" and prefix "openai/" gives
        // "openai/gpt-x". With "openai/gpt-x" as the id, the prefix is not doubled.
        return string.IsNullOrEmpty(selectorPrefix) ||
               nativeId.StartsWith(selectorPrefix, StringComparison.OrdinalIgnoreCase)
            ? nativeId
            : $"{selectorPrefix}{nativeId}";
    }
}
