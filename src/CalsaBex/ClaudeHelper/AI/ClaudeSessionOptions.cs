using System;
using CalsaBex.ClaudeHelper.Types;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper.AI;

/// <summary>
/// Claude session options
/// </summary>
public sealed class ClaudeSessionOptions
{
    /// <summary>
    /// Gets or sets the permission mode
    /// </summary>
    public PermissionMode? PermissionMode { get; set; }

    /// <summary>
    /// Gets or sets the cession
    /// </summary>
    public CessionId? CessionId { get; set; }

    /// <summary>
    /// Gets or sets the cession id to resume
    /// </summary>
    public string? ResumeCessionId { get; set; }

    /// <summary>
    /// Gets or sets the Claude session id
    /// </summary>
    public string? SessionId { get; set; }

    /// <summary>
    /// Gets or sets the model
    /// </summary>
    public string? Model { get; set; }

    /// <summary>
    /// Gets or sets the tools allowed by Claude Code
    /// </summary>
    public string[] AllowedTools { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Gets or sets the tools disallowed by Claude Code
    /// </summary>
    public string[] DisallowedTools { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Gets or sets the additional directories available to Claude Code
    /// </summary>
    public string[] AddDir { get; set; } = Array.Empty<string>();

    /// <summary>
    /// Gets or sets the working directory
    /// </summary>
    public string WorkingDirectory { get; set; } = string.Empty;
}
