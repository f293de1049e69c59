/*
 * Records a dispatch failure inside a session's JSON metadata string. Upsert parses the text into
 * an object, sets the "pendingDispatch" entry, and serializes the result back.
 */
using System;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace CalsaBex.Orleans.Models;

public static class PendingDispatchFailureMetadata
{
    public const string Key = "pendingDispatch";

    public static string? Upsert(string? sessionMetadata, string reason, int attempts, DateTime failedAtUtc)
    {
        var metadata = ParseObject(sessionMetadata);
        // Assigning the key replaces any earlier failure entry, so only the latest failure is
        // kept.
        metadata[Key] = new JsonObject
        {
            ["status"] = "failed",
            ["reason"] = reason,
            ["attempts"] = attempts,
            ["failedAtUtc"] = failedAtUtc.ToString("O", CultureInfo.InvariantCulture)
        };
        return metadata.ToJsonString();
    }

    private static JsonObject ParseObject(string? sessionMetadata)
    {
        if (string.IsNullOrWhiteSpace(sessionMetadata))
        {
            return [];
        }

        try
        {
            // Malformed JSON, or JSON that is not an object (e.g. an array), yields an empty
            // object, and the old metadata is then lost.
            return JsonNode.Parse(sessionMetadata) as JsonObject ?? [];
        }
        catch (JsonException)
        {
            return [];
        }
    }
}
