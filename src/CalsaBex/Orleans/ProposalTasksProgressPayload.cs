/*
 * Defines the progress payload, serialized as e.g. {"completed":3,"total":5}, and the location a
 * resolver returns.
 */
using System.Text.Json.Serialization;

namespace CalsaBex.Orleans;

internal sealed record ProposalTasksProgressPayload(
    [property: JsonPropertyName("completed")] int Completed,
    [property: JsonPropertyName("total")] int Total);

internal sealed record ProposalTasksLocation(string ProjectPath, string ProposalName);
