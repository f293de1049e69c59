namespace TallaTia.Libs.Core.Tools;

/// <summary>The canonical tool kinds (those of the Agent Client Protocol, plus MCP).</summary>
public static class ToolKinds
{
    public const string Read = "read";
    public const string Edit = "edit";
    public const string Delete = "delete";
    public const string Move = "move";
    public const string Search = "search";
    public const string Execute = "execute";
    public const string Think = "think";
    public const string Fetch = "fetch";
    public const string SwitchMode = "switch_mode";
    public const string Mcp = "mcp";
    public const string Other = "other";

    private static readonly HashSet<string> Canonical =
        [Read, Edit, Delete, Move, Search, Execute, Think, Fetch, SwitchMode, Mcp, Other];

    private static readonly Dictionary<string, string> Aliases = new(StringComparer.Ordinal)
    {
        ["switchmode"] = SwitchMode,
        ["write"] = Edit,
        ["create"] = Edit,
        ["patch"] = Edit,
        ["remove"] = Delete,
        ["rename"] = Move,
        ["grep"] = Search,
        ["glob"] = Search,
        ["find"] = Search,
        ["bash"] = Execute,
        ["shell"] = Execute,
        ["command"] = Execute,
        ["exec"] = Execute,
        ["thinking"] = Think,
        ["reasoning"] = Think,
        ["web_fetch"] = Fetch,
        ["webfetch"] = Fetch,
    };

    /// <summary>
    /// Lower-cases and maps a kind name onto the canonical set ("Switch-Mode" → "switch_mode", "bash" →
    /// "execute"); anything unknown becomes <see cref="Other"/>.
    /// </summary>
    public static string Normalize(string? kind)
    {
        if (string.IsNullOrWhiteSpace(kind))
        {
            return Other;
        }

        var normalized = kind.Trim().ToLowerInvariant().Replace('-', '_').Replace(' ', '_');
        if (Canonical.Contains(normalized))
        {
            return normalized;
        }

        return Aliases.TryGetValue(normalized, out var alias) ? alias : Other;
    }
}
