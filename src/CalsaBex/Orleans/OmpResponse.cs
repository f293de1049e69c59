/*
 * Declares a serializable executor response subtype with no members of its own.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using global::Orleans;

namespace CalsaBex.Orleans;

[GenerateSerializer]
[Alias("CalsaBex.Orleans.Dto.OmpResponse")]
public class OmpResponse : ExecutorResponse
{
}
