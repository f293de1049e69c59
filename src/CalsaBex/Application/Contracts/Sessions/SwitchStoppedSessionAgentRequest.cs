/*
 * Names the hero to switch a stopped session's agent to.
 */
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Sessions;

public class SwitchStoppedSessionAgentRequest
{
    [Required]
    public string HeroId { get; set; } = string.Empty;
}
