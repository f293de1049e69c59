using Orleans;

namespace CalsaBex.Orleans;

/// <summary>
/// Response payload returned by CodebuddyCode executor.
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.Dto.CodebuddyResponse")]
public class CodebuddyResponse : ExecutorResponse
{
}
