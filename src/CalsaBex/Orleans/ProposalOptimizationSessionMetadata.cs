using System.Text.Json;
using System.Text.Json.Nodes;
using CalsaBex.Application.Contracts.Dto;
using CalsaBex.Models;

namespace CalsaBex.Orleans;

/// <summary>
/// Writes the summary of the last applied proposal optimization bundle into the session metadata
/// JSON, under the "proposalOptimization" key.
/// </summary>
public static class ProposalOptimizationSessionMetadata
{
    /// <summary>
    /// Replaces the stored summary and keeps every other key. Metadata that is empty or not a JSON
    /// object is started afresh.
    /// </summary>
    public static string Upsert(string? metadata, ProposalOptimizationBundleSummaryDto summary)
    {
        ArgumentNullException.ThrowIfNull(summary);

        var root = ParseMetadata(metadata);
        root[C.SessionMetadataKeys.ProposalOptimizationMetadataKey] = JsonSerializer.SerializeToNode(summary);
        return root.ToJsonString();
    }

    private static JsonObject ParseMetadata(string? metadata)
    {
        if (string.IsNullOrWhiteSpace(metadata))
        {
            return [];
        }

        try
        {
            return JsonNode.Parse(metadata) as JsonObject ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }
}
