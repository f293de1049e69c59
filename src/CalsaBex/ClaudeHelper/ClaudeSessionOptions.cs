/*
 * Per-call settings that ClaudeStreamManager maps onto the SDK options. Exactly one of CessionId
 * and ResumeCessionId must be set, or sending throws.
 */
using CalsaBex.ClaudeHelper.Types;
using CalsaBex.Models;

namespace CalsaBex.ClaudeHelper;

public class ClaudeSessionOptions
{
  public string[] AllowedTools { get; set; } = [];

  public string[] DisallowedTools { get; set; } = [];

  public string[] AddDir { get; set; } = [];

  public PermissionMode? PermissionMode { get; set; }

  public CessionId? CessionId { get; set; }

  public CessionId? ResumeCessionId { get; set; }

  public string? SessionId { get; set; }

  public string? Model { get; init; }

  public string WorkingDirectory { get; init; } = string.Empty;
}
