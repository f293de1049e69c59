namespace CalsaBex.Application.Contracts.Dto;

/// <summary>
/// Authority-issued prompt data for the convert-to-proposal workflow.
/// </summary>
public class ConvertToProposalCalreroSkillPromptResponseDto
{
    /// <summary>
    /// "started" when Calrero Skill should resume, or "already_running" when
    /// another scanner owner remains active.
    /// </summary>
    public required string Outcome { get; set; }

    /// <summary>
    /// The scanner prompt, present only when Outcome = "started".
    /// </summary>
    public string? Prompt { get; set; }
}
