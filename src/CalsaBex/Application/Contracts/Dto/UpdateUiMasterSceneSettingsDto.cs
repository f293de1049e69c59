using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CalsaBex.Application.Contracts.Dto;

public class UpdateUiMasterSceneSettingsDto
{
    [Required]
    public string SceneKey { get; set; } = string.Empty;

    /// <summary>
    /// Required also rejects empty strings, so the empty default fails validation until a real id
    /// is sent.
    /// </summary>
    [Required]
    public string CaptainHeroId { get; set; } = string.Empty;

    public List<string> SupportHeroIds { get; set; } = new();

    /// <summary>
    /// Enables optimistic concurrency for mutating composite calls.
    /// Null preserves legacy last-write-wins behavior.
    /// </summary>
    public int? ExpectedVersion { get; set; }
}
