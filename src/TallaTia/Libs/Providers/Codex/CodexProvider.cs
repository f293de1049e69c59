using System.Text.Json;
using TallaTia.Libs.Core.Environment;
using TallaTia.Libs.Providers.Acp;
using TallaTia.Libs.Providers.Runtime;

namespace TallaTia.Libs.Providers.Codex;

/// <summary>
/// codex in ACP mode ("codex acp"), spoken to over stdio.
/// </summary>
public sealed class CodexProvider : AcpCliProvider<CodexOptions>
{
    public const string DefaultExecutable = "codex";

    public CodexProvider(
        IRuntimeEnvironmentResolver? runtimeEnvironmentResolver = null,
        string executablePath = DefaultExecutable,
        ICliProcessOwnershipTracker? processOwnershipTracker = null)
        : base("calsabex", ["acp"], () => new CodexOptions { ExecutablePath = executablePath }, runtimeEnvironmentResolver, processOwnershipTracker)
    {
    }

    /// <summary>
    /// Reads the failure text of a terminal message ("error" or "turn.failed"): its "error" as a
    /// string, or the "message" of an "error" object.
    /// </summary>
    public static bool TryExtractTerminalMessage(JsonElement content, out string? message)
    {
        message = null;
        if (content.ValueKind != JsonValueKind.Object || !content.TryGetProperty("error", out var error))
        {
            return false;
        }

        message = error.ValueKind switch
        {
            JsonValueKind.String => error.GetString(),
            JsonValueKind.Object when error.TryGetProperty("message", out var text) && text.ValueKind == JsonValueKind.String => text.GetString(),
            _ => null,
        };
        return message is not null;
    }
}
