using System.Collections.Generic;

namespace CalsaBex.Application.DTOs;

/// <summary>The prompts whose images are generated again; none (or only blank ids) means every prompt.</summary>
public class PromptImageRefreshRequest
{
    public List<string>? PromptIds { get; set; }
}
