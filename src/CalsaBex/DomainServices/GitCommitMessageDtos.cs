/*
 * Data shapes for generating a commit message: the request lists staged files, and the response
 * reports success, the text or an error.
 */
using System.Collections.Generic;
using Orleans;

namespace CalsaBex.DomainServices;

public class GitCommitMessageRequestDto
{
    public List<GitFileStatusDto> StagedFiles { get; set; } = new();
}

/// <summary>
/// Orleans serializes this by the Id numbers, so keep each existing Id attached to the same
/// property.
/// </summary>
[GenerateSerializer]
[Alias("PCode.DomainServices.GitCommitMessageResponseDto")]
public class GitCommitMessageResponseDto
{
    [Id(0)]
    public bool Success { get; set; }

    [Id(1)]
    public string Message { get; set; }

    [Id(2)]
    public string ErrorMessage { get; set; }
}
