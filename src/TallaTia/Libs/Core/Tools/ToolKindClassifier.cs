using System.Text.Json;

namespace TallaTia.Libs.Core.Tools;

/// <summary>A tool's canonical kind and, for MCP tools, its server.</summary>
public sealed record ToolKindResolution(string Kind, string? Server);

/// <summary>
/// Classifies a tool call into one of <see cref="ToolKinds"/>. In order: an MCP name ("mcp__server__tool") or an
/// MCP server hint; the kind the provider reported; the tool's name; the shape of its input; else "other".
/// </summary>
public static class ToolKindClassifier
{
    private const string McpPrefix = "mcp__";

    private static readonly Dictionary<string, string> ByName = new(StringComparer.OrdinalIgnoreCase)
    {
        ["read"] = ToolKinds.Read,
        ["read_file"] = ToolKinds.Read,
        ["view"] = ToolKinds.Read,
        ["notebookread"] = ToolKinds.Read,
        ["edit"] = ToolKinds.Edit,
        ["multiedit"] = ToolKinds.Edit,
        ["write"] = ToolKinds.Edit,
        ["write_file"] = ToolKinds.Edit,
        ["create_file"] = ToolKinds.Edit,
        ["notebookedit"] = ToolKinds.Edit,
        ["apply_patch"] = ToolKinds.Edit,
        ["str_replace"] = ToolKinds.Edit,
        ["delete"] = ToolKinds.Delete,
        ["delete_file"] = ToolKinds.Delete,
        ["move"] = ToolKinds.Move,
        ["move_file"] = ToolKinds.Move,
        ["rename"] = ToolKinds.Move,
        ["grep"] = ToolKinds.Search,
        ["glob"] = ToolKinds.Search,
        ["ls"] = ToolKinds.Search,
        ["list_directory"] = ToolKinds.Search,
        ["search"] = ToolKinds.Search,
        ["find"] = ToolKinds.Search,
        ["bash"] = ToolKinds.Execute,
        ["bashoutput"] = ToolKinds.Execute,
        ["killshell"] = ToolKinds.Execute,
        ["shell"] = ToolKinds.Execute,
        ["exec"] = ToolKinds.Execute,
        ["exec_command"] = ToolKinds.Execute,
        ["run_terminal_cmd"] = ToolKinds.Execute,
        ["terminal"] = ToolKinds.Execute,
        ["think"] = ToolKinds.Think,
        ["todowrite"] = ToolKinds.Think,
        ["task"] = ToolKinds.Think,
        ["webfetch"] = ToolKinds.Fetch,
        ["web_fetch"] = ToolKinds.Fetch,
        ["websearch"] = ToolKinds.Fetch,
        ["web_search"] = ToolKinds.Fetch,
        ["fetch"] = ToolKinds.Fetch,
        ["exitplanmode"] = ToolKinds.SwitchMode,
        ["switch_mode"] = ToolKinds.SwitchMode,
    };

    /// <param name="provider">The kind the provider reported for the call, if any.</param>
    /// <param name="toolName">The tool's name as the provider gave it.</param>
    /// <param name="input">The call's arguments as JSON.</param>
    /// <param name="mcpServerHint">The MCP server, when the provider names it apart from the tool.</param>
    public static ToolKindResolution Resolve(string? provider, string? toolName, string? input, string? mcpServerHint = null)
    {
        var name = toolName?.Trim() ?? string.Empty;
        if (name.StartsWith(McpPrefix, StringComparison.OrdinalIgnoreCase))
        {
            var rest = name[McpPrefix.Length..];
            var separator = rest.IndexOf("__", StringComparison.Ordinal);
            var server = separator > 0 ? rest[..separator] : mcpServerHint;
            return new ToolKindResolution(ToolKinds.Mcp, string.IsNullOrWhiteSpace(server) ? null : server);
        }

        if (!string.IsNullOrWhiteSpace(mcpServerHint))
        {
            return new ToolKindResolution(ToolKinds.Mcp, mcpServerHint);
        }

        var reported = ToolKinds.Normalize(provider);
        if (reported != ToolKinds.Other)
        {
            return new ToolKindResolution(reported, null);
        }

        if (ByName.TryGetValue(name, out var byName))
        {
            return new ToolKindResolution(byName, null);
        }

        return new ToolKindResolution(FromInput(input), null);
    }

    private static string FromInput(string? input)
    {
        if (string.IsNullOrWhiteSpace(input))
        {
            return ToolKinds.Other;
        }

        try
        {
            using var document = JsonDocument.Parse(input);
            var root = document.RootElement;
            if (root.ValueKind != JsonValueKind.Object)
            {
                return ToolKinds.Other;
            }

            bool Has(params string[] keys) => keys.Any(key => root.TryGetProperty(key, out _));
            if (Has("command", "cmd"))
            {
                return ToolKinds.Execute;
            }

            if (Has("old_string", "oldString", "old_text", "oldText", "new_string", "newString", "content", "patch"))
            {
                return ToolKinds.Edit;
            }

            if (Has("pattern", "query"))
            {
                return ToolKinds.Search;
            }

            if (Has("url"))
            {
                return ToolKinds.Fetch;
            }

            return Has("file_path", "filePath", "path") ? ToolKinds.Read : ToolKinds.Other;
        }
        catch (JsonException)
        {
            return ToolKinds.Other;
        }
    }
}
