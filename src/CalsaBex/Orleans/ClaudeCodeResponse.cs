using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Lightweight response holder for Claude Code execution results exposed to Orleans clients.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.Dto.ClaudeCodeResponse")]
public class ClaudeCodeResponse
{
    /// <summary>
    /// Gets or sets the text of the latest final response event, when available.
    /// </summary>
    [Id(0)]
    public string? RawJson { get; set; }

    /// <summary>
    /// Gets or sets the structured snapshot of standalone Claude Code agent work captured for the latest final response.
    /// </summary>
    [Id(1)]
    public ExecutorAgentWorkSnapshot? AgentWorkSnapshot { get; set; }

    /// <summary>
    /// Gets or sets the structured user question requested by the executor.
    /// </summary>
    [Id(2)]
    public ExecutorUserQuestion? UserQuestion { get; set; }

    /// <summary>
    /// Gets or sets the structured outcome of an attempted steer.
    /// </summary>
    [Id(3)]
    public ExecutorSteerOutcome? Steer { get; set; }
}
