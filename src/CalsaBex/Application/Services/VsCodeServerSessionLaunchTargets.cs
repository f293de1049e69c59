namespace CalsaBex.Application.Services;

/// <summary>
/// What a session opens in Code Server: its default workspace, its proposal folder, or a local
/// path from the chat.
/// </summary>
public static class VsCodeServerSessionLaunchTargets
{
    public const string Default = "default";
    public const string ProposalFolder = "proposal-folder";
    public const string ChatLocalPath = "chat-local-path";

    private static readonly string[] Targets = [Default, ProposalFolder, ChatLocalPath];

    /// <summary>
    /// A blank target means the default; known targets match ignoring case and surrounding
    /// spaces. Anything else is rejected.
    /// </summary>
    public static bool TryNormalize(string? target, out string normalizedTarget)
    {
        if (string.IsNullOrWhiteSpace(target))
        {
            normalizedTarget = Default;
            return true;
        }

        var match = Targets.FirstOrDefault(known => string.Equals(known, target.Trim(), StringComparison.OrdinalIgnoreCase));
        normalizedTarget = match ?? string.Empty;
        return match is not null;
    }
}
