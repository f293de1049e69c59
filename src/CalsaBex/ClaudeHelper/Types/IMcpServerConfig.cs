namespace CalsaBex.ClaudeHelper.Types;

/// <summary>
/// An MCP server handed to Claude Code, told apart by its transport "type".
/// </summary>
public interface IMcpServerConfig
{
    string Type { get; }
}
