using Orleans;
namespace CalsaBex.Orleans;

/// <summary>
///     Hermes 执行响应 DTO。
/// </summary>
[GenerateSerializer]
[Alias("PCode.Orleans.Dto.HermesResponse")]
public class HermesResponse : ExecutorResponse
{
}
