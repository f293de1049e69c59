/*
 * A subtype of ExecutorResponse that adds no fields; its alias alone sets it apart.
 */
namespace CalsaBex.Orleans;
[Alias("PCode.Orleans.Dto.DshResponse")]
[GenerateSerializer]
public class DshResponse : ExecutorResponse
{
}
