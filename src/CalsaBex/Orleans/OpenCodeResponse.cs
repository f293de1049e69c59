/*
 * Declares a serializable executor response subtype with no members of its own.
 */
using global::Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.Dto.OpenCodeResponse")]
public class OpenCodeResponse : ExecutorResponse
{
}
